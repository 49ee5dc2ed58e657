/*
 * Shows an alarm as four floating Smart Client windows placed as quadrants of a given rectangle,
 * each backed by its own view holding one camera. The first quadrant plays from preSeconds before
 * the alarm time, the second is paused at the alarm time, the third plays forward from it, and the
 * fourth gets no playback command. buildWindow routes to showAlarmWindow or closeWindow. The four
 * view items are created once in a temporary group and reused. The window FQIDs returned on open
 * are remembered, so later alarms restore and re-aim the same windows, and closeWindow minimizes
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.Client;
using DALTEDOR.Global;
using System.Drawing;
using System.Diagnostics;
using DALTEDOR.source.SUT;

namespace DALTEDOR
{
    public class quadAlarm
    {

        private static quadAlarm instance;


        public static ConfigItem tempQUADgroup = null;
        private static int m_iViewCounter = 0;
        private bool m_bMyMessageInProgress = false;



        // keep in class level members
        private FQID m_fMyWindowFQID2;
        private windowAndViewManager m_pParent;

        private Dictionary<string, FQID> m_dNameWindowFQID = new Dictionary<string, FQID>();
        /// <summary>
        /// One window FQID per quadrant, indexed like m_aViews and m_aViewNames; an entry is null
        /// until its window opens and is reset to null once that window no longer exists.
        /// </summary>
        private FQID[] m_aFQIDs = new FQID[4];
        /// <summary>
        /// Compared by reference in showAlarmWindow, not by content, to detect a repeat of the same
        /// camera list.
        /// </summary>
        string[] m_saCameraIdListActual = new string[0];
        string m_sTimeStampActual = "";
        MultiWindowCommandData m_RechercheDataActual;
        bool m_bStartLast = false;
        int preSecondsActual;
        int postSecondsActual;

        private ViewAndLayoutItem[] m_aViewAndLayoutItems = new ViewAndLayoutItem[0];

        private ConfigItem m_ciGroupItem;
        private ConfigItem m_ciGroupItemNew;
        /// <summary>
        /// Names of the four child views, created in this order so that index i matches quadrant i.
        /// </summary>
        private string[] m_aViewNames = new string[] { "Voralarm", "Alarmbild", "Nachalarm", "Livebild" };
        /// <summary>
        /// Rectangle the quadrants were last computed from; they are recomputed only when this
        /// changes.
        /// </summary>
        private Rectangle m_rectViews;
        private Rectangle[] m_aViews = new Rectangle[4];

        private bool m_bViewBuild = false;


        public quadAlarm(windowAndViewManager pParent)
        {
            m_pParent = pParent;
        }

        ~quadAlarm()
        {
        }




        /// <summary>
        /// Returns the FQID of the first item whose kind matches, or null for a null list or when
        /// nothing matches.
        /// </summary>
        private FQID GetFirstOfKind(List<Item> items, Guid kind)
        {
            if (items != null)
            {
                foreach (Item item in items)
                {
                    if (item.FQID.Kind == kind)
                        return item.FQID;
                }
            }
            return null;
        }






        public void preBuildWindows(Rectangle rectAll)
        {
            return;
        }


        /// <summary>
        /// bStart chooses between opening or updating the quadrants and minimizing them.
        /// </summary>
        public void buildWindow(string sViewName, string[] sCameraIdList, String sTimeStamp, bool bStart, Rectangle rect, int preSeconds = 10, int postSeconds = 30)
        {
            

            if (bStart)
                showAlarmWindow(sViewName, sCameraIdList, sTimeStamp, rect, preSeconds, postSeconds);
            else
                closeWindow(sViewName, sCameraIdList, sTimeStamp, rect, preSeconds, postSeconds);
        }


        /// <summary>
        /// The parameters are not read. Clearing the remembered camera list and timestamp makes the
        /// next show insert the camera again and send SelectWindow to existing windows; after that,
        /// each remembered window that still exists is minimized.
        /// </summary>
        public void closeWindow(string sViewName, string[] sCameraIdList, String sTimeStamp = "", Rectangle rect = new Rectangle(), int preSeconds = 10, int postSeconds = 30)
        {
            m_bStartLast = false;
            m_saCameraIdListActual = null;
            m_sTimeStampActual = "";

            MultiWindowCommandData Data = new MultiWindowCommandData();
            Data.MultiWindowCommand = MultiWindowCommands.MinimizeWindow;


            for (int i = 0; i < m_aFQIDs.Count(); i++)
            {
                if (m_aFQIDs[i] != null)
                {
                    // A window missing from the configuration has been closed, so its FQID is
                    // dropped and the next show opens a new window.
                    if (Configuration.Instance.GetItem(m_aFQIDs[i].ObjectId, Kind.Window) != null)
                    {
                        Data.Window = m_aFQIDs[i];
                        Message MessageToSend = new Message(MessageId.SmartClient.MultiWindowCommand, Data);
                        SendMessageOnUiThread(MessageToSend);
                    }
                    else
                        m_aFQIDs[i] = null;
                }
            }
        }


        public void showAlarmWindow(string sViewName, string[] sCameraIdList, String sTimeStamp, Rectangle rechRect, int preSeconds = 10, int postSeconds = 30)
        {


            try
            {
                // An empty camera list throws here and the catch only logs it, so nothing is
                // shown.
                Trace.WriteLine(sCameraIdList[0] + " " + sTimeStamp);
                DateTime dtStamp = DateTime.Parse(sTimeStamp);
                DateTime dtTimestamp = dtStamp;
                
                bool bCommandOpenNoOverwriteOfView = false;


                // With reference equality only the same array instance counts as a repeat; in that
                // case the camera is not inserted into the views again.
                if (sCameraIdList == m_saCameraIdListActual)
                    bCommandOpenNoOverwriteOfView = true;


                m_saCameraIdListActual = sCameraIdList;
                m_bStartLast = true;


                bool bFound = false;
                // Only the first camera is used: bFound is set during the first pass, so the
                // second pass returns at once.
                foreach (string cameraString in sCameraIdList)
                {

                    MultiWindowCommandData Data;

                    if (bFound == true)
                        return;




                    // The temporary group is shared through the global object and created once;
                    // this instance's "alarm" child is also created only once.
                    if (Global.global.Instance.m_ciTempGroupItem is null)
                        Global.global.Instance.m_ciTempGroupItem = ClientControl.Instance.CreateTemporaryGroupItem("DALTEDOR");


                    if (m_ciGroupItemNew is null)
                        m_ciGroupItemNew = Global.global.Instance.m_ciTempGroupItem.AddChild("alarm", Kind.View, FolderType.No);







                    // For rechRect (0,0,1920,1080) each quadrant is 960x540: quadrant 0 at (0,0),
                    // 1 at (960,0), 2 at (0,540) and 3 at (960,540). Odd sizes lose the last pixel
                    // column or row to integer division.
                    if (m_rectViews != rechRect)
                    {
                        int screenX = rechRect.X;
                        int screenY = rechRect.Y;
                        int screenHeight = rechRect.Height;
                        int screenWidth = rechRect.Width;

                        m_aViews[0] = new Rectangle(new Point(screenX, screenY), new Size(screenWidth / 2, screenHeight / 2));
                        m_aViews[1] = new Rectangle(new Point(screenX + (screenWidth / 2), screenY), new Size(screenWidth / 2, screenHeight / 2));
                        m_aViews[2] = new Rectangle(new Point(screenX, screenY + (screenHeight / 2)), new Size(screenWidth / 2, screenHeight / 2));
                        m_aViews[3] = new Rectangle(new Point(screenX + (screenWidth / 2), screenY + (screenHeight / 2)), new Size(screenWidth / 2, screenHeight / 2));

                        m_rectViews = rechRect;
                    }

                    // The four views are created and saved once per instance, each with one layout
                    // rectangle at (0,0) sized 999x999, and the group is then marked modified;
                    // later calls reuse these views.
                    if (m_aViewAndLayoutItems.Count() < 4)
                    {
                        Rectangle[] aRects = new Rectangle[] { new Rectangle(0, 0, 999, 999) };

                        m_aViewAndLayoutItems = new ViewAndLayoutItem[4];
                        for (int i = 0; i < m_aViewAndLayoutItems.Count(); i++)
                        {
                            m_aViewAndLayoutItems[i] = (ViewAndLayoutItem)m_ciGroupItemNew.AddChild(m_aViewNames[i], Kind.View, FolderType.UserDefined);
                            m_aViewAndLayoutItems[i].Layout = aRects;
                            ClientControl.Instance.CallOnUiThread(delegate
                            {
                                m_aViewAndLayoutItems[i].Save();
                            });

                        }

                        ClientControl.Instance.CallOnUiThread(delegate
                        {
                            Global.global.Instance.m_ciTempGroupItem.PropertiesModified();
                        });
                    }



                    Data = new MultiWindowCommandData();



                    // The first window in the configuration is the starting target of the command
                    // data.
                    List<Item> items = Configuration.Instance.GetItemsByKind(Kind.Window);
                    Data.Window = this.GetFirstOfKind(items, Kind.Window);
                    Data.PlaybackSupportedInFloatingWindow = true;



                    List<Item> screenItems = Configuration.Instance.GetItemsByKind(Kind.Screen);
                    FQID screenId = this.GetFirstOfKind(screenItems, Kind.Screen);


                    for (int i = 0; i < m_aViewAndLayoutItems.Count(); i++)
                    {


                        string sCommand = "";
                        bool bExistingWindow = false;


                        // A remembered FQID is reused only if the configuration still knows that
                        // window.
                        if (m_aFQIDs[i] != null && Configuration.Instance.GetItem(m_aFQIDs[i].ObjectId, Kind.Window) != null)
                        {
                            bExistingWindow = true;
                        }

                        // Existing windows are restored where they are; new ones open at the
                        // quadrant's position and size, showing this quadrant's view.
                        if (bExistingWindow)
                            Data.MultiWindowCommand = MultiWindowCommands.RestoreWindow;
                        else
                        {
                            Data.X = m_aViews[i].Location.X;
                            Data.Y = m_aViews[i].Location.Y;
                            Data.Height = m_aViews[i].Size.Height;
                            Data.Width = m_aViews[i].Size.Width;


                            // Specify that a ViewAndLayout item has to be created
                            Data.View = m_aViewAndLayoutItems[i].FQID;
                            Data.MultiWindowCommand = MultiWindowCommands.OpenFloatingWindow;

                        }


                        // The camera goes in as the view's first item, except when the same camera
                        // list is repeated.
                        if (bCommandOpenNoOverwriteOfView == false)
                        {
                            Dictionary<string, string> cameraViewItemProperties = new Dictionary<string, string>();
                            cameraViewItemProperties.Add("CameraId", cameraString);
                            VideoOS.Platform.ClientControl.Instance.CallOnUiThread(delegate
                            {
                                m_aViewAndLayoutItems[i].InsertBuiltinViewItem(0, ViewAndLayoutItem.CameraBuiltinId, cameraViewItemProperties);
                            });
                        }


                        // The open command returns the new window as its first result; if nothing
                        // comes back, the previous FQID is kept. Data.Window then points at this
                        // quadrant's window for the rest of this pass.
                        var foundObjects = SendMessageOnUiThread(new Message(MessageId.SmartClient.MultiWindowCommand, Data));
                        if (foundObjects != null && foundObjects.Count() > 0)
                        {
                            m_aFQIDs[i] = foundObjects[0] as FQID;
                        }
                        Data.Window = m_aFQIDs[i];


                        // SelectWindow is sent to an existing window when the alarm time has
                        // changed, and always to the last quadrant.
                        if (((m_sTimeStampActual != sTimeStamp) && bExistingWindow) || i == 3)
                        {
                            Data.MultiWindowCommand = MultiWindowCommands.SelectWindow;
                            VideoOS.Platform.ClientControl.Instance.CallOnUiThread(delegate
                            {
                                EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.MultiWindowCommand, Data), null, null);
                            });
                        }



                        Data.MultiWindowCommand = MultiWindowCommands.RestoreWindow;
                        VideoOS.Platform.ClientControl.Instance.CallOnUiThread(delegate
                        {
                            EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.MultiWindowCommand, Data), null, null);
                        });





                        // For an alarm time T and preSeconds 10, quadrant 0 starts at T minus 10
                        // seconds and quadrants 1 and 2 start at T; quadrant 3 keeps the last
                        // value but gets no playback command.
                        if (i == 0)
                        {
                            dtTimestamp = dtStamp.AddSeconds(preSeconds * (-1));
                        }

                        if (i == 1 || i == 2)
                        {

                            dtTimestamp = dtStamp;
                        }

                        Trace.WriteLine(sCameraIdList[0] + " " + i.ToString() + " " + dtTimestamp.ToString());
                        // Quadrants 0–2 jump to the timestamp and play forward, each in its own
                        // window. The live quadrant
                        // gets no playback command.
                        if (i == 0 || i == 1 || i == 2)
                        {
                            //Wichtig
                            if (!bExistingWindow == true)
                            {
                                VideoOS.Platform.ClientControl.Instance.CallOnUiThread(delegate
                                {
                                    EnvironmentManager.Instance.PostMessage(new Message(MessageId.SmartClient.ChangeModeCommand) { Data = Mode.ClientPlayback }, Data.Window);
                                });
                            }

                            sCommand = "Goto";
                            VideoOS.Platform.ClientControl.Instance.CallOnUiThread(delegate
                            {
                                EnvironmentManager.Instance.SendMessage(new Message(VideoOS.Platform.Messaging.MessageId.SmartClient.PlaybackCommand, new PlaybackCommandData { Command = sCommand, DateTime = dtTimestamp, Speed = 1 }), Data.Window);
                            });
                            Trace.WriteLine(cameraString + " " + sCommand + " " + sTimeStamp);

                            sCommand = "PlayForward";
                            VideoOS.Platform.ClientControl.Instance.CallOnUiThread(delegate
                            {
                                EnvironmentManager.Instance.SendMessage(new Message(VideoOS.Platform.Messaging.MessageId.SmartClient.PlaybackCommand, new PlaybackCommandData { Command = sCommand, DateTime = dtTimestamp, Speed = 1 }), Data.Window);
                            });


                        }


                        // Quadrant 1 is stopped right after PlayForward, so it holds at the alarm
                        // time.
                        if (i == 1)
                        {
                            sCommand = "PlayStop";
                            VideoOS.Platform.ClientControl.Instance.CallOnUiThread(delegate
                            {
                                EnvironmentManager.Instance.SendMessage(new Message(VideoOS.Platform.Messaging.MessageId.SmartClient.PlaybackCommand, new PlaybackCommandData { Command = sCommand, DateTime = dtTimestamp, Speed = 1 }), Data.Window);
                            });
                        }



                        bFound = true;
                    }
                    // State is recorded after the first camera's pass, so the next call can detect
                    // a repeated list and a changed timestamp.
                    m_RechercheDataActual = Data;
                    m_saCameraIdListActual = sCameraIdList;
                    m_sTimeStampActual = sTimeStamp;
                }



            }
            catch (Exception ex)
            {
                // Any exception, including a timestamp that DateTime.Parse rejects, ends the call
                // with only a trace line.
                Trace.WriteLine("buildQuadAlarmWindow(string[] sCameraIdList, String sTimeStamp, int preSeconds = 10, int postSeconds = 30)\n " + ex.ToString());
            }



            return;
        }



        /// <summary>
        /// Runs SendMessage through CallOnUiThread and returns the collection the delegate stored,
        /// or null if none was stored; showAlarmWindow reads the new window's FQID from this
        /// result.
        /// </summary>
        private System.Collections.ObjectModel.Collection<object> SendMessageOnUiThread(Message message)
        {
            // Because moving floating windows must be done on GUI thread
            System.Collections.ObjectModel.Collection<object> sendResult = null;
            ClientControl.Instance.CallOnUiThread(delegate {
                sendResult = EnvironmentManager.Instance.SendMessage(message);
            });

            return sendResult;
        }












    }
}
