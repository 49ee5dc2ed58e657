/*
 * Shows a list of cameras in a floating Smart Client window and later hides or closes that window.
 * showWindow chooses a layout for the camera count and reuses or creates a view for that layout
 * under a temporary group. It then fills the view with camera view items and sends
 * MultiWindowCommand messages that either open a floating window or put the view into the existing
 * one, and finally restores the window. closeWindow either puts an empty one-slot view into the
 * window and minimizes it, or closes it. The current window, view, camera list and rectangle are
 * kept in fields between calls, so a repeated showWindow with the same cameras and rectangle only
 * restores the window.
 */
using System;
using VideoOS.Platform.Messaging;
using System.Drawing;
using VideoOS.Platform;
using System.Diagnostics;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.Client;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;

namespace DALTEDOR
{
    /// <summary>
    /// Tracks at most one window at a time. Its identity is kept in m_FQIDwindowActual, and both
    /// showWindow and closeWindow read and update it.
    /// </summary>
    public class alarmCams
    {
        /// <summary>
        /// Window returned by the last open or set command. It is null before the first successful
        /// showWindow and after closeWindow takes the close path.
        /// </summary>
        private FQID m_FQIDwindowActual;

        private windowAndViewManager m_pParent;

        /// <summary>
        /// Set to true after closeWindow minimizes the window and to false after showWindow
        /// restores it.
        /// </summary>
        public bool m_bViewMinimized;

        /// <summary>
        /// Starts as true and is not assigned elsewhere in this class. With that value, closeWindow
        /// minimizes instead of closing, and showWindow skips its own closeWindow call.
        /// </summary>
        private bool bHideWindow = true;

        /// <summary>
        /// View currently shown in the window. closeWindow compares it by reference with the cached
        /// empty view to decide whether it has to swap views.
        /// </summary>
        private ViewAndLayoutItem m_ViewAndLayoutItemActual;

        /// <summary>
        /// Starts as an empty array, so the first non-empty list compares as different. An empty
        /// list passed on the first call compares as equal.
        /// </summary>
        private string[] m_saCameraIdListActual = new string[0]; 

        /// <summary>
        /// Holds one view per layout key, created on first use and reused afterwards. The key "0x0"
        /// is used only by closeWindow, for the empty view.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, ViewAndLayoutItem> m_dLayoutViewAndLayoutItem = new System.Collections.Generic.Dictionary<string, ViewAndLayoutItem>();

        /// <summary>
        /// First Window item found at construction. showWindow opens new floating windows through
        /// it.
        /// </summary>
        private FQID m_FirstWindowFQID;
        private FQID m_FirstScreenFQID;
        /// <summary>
        /// Rectangle from the most recent showWindow call. closeWindow reuses it to place the empty
        /// view.
        /// </summary>
        private System.Drawing.Rectangle m_rectWindow;

        public alarmCams(windowAndViewManager pParent)
        {
            m_pParent = pParent;
            // The lookups run once per instance, so windows or screens added later are not seen.
            // Each FQID stays null if no item of that kind exists.
            var allwindows = Configuration.Instance.GetItemsByKind(Kind.Window);
            m_FirstWindowFQID = GetFirstOfKind(allwindows, Kind.Window);

            var allscreens = Configuration.Instance.GetItemsByKind(Kind.Screen);
            m_FirstScreenFQID = GetFirstOfKind(allscreens, Kind.Screen);
        }

        ~alarmCams() { }

        /// <summary>
        /// Sends a message that needs to be send on UI thread.
        /// It will return a Collection of objects that have been returned by the receivers of the message.
        /// </summary>
        /// <param name="message">The message to send</param>
        /// <returns></returns>
        private Collection<object> SendMessageOnUiThread(Message message)
        {
            Collection<object> objects = null;
            // The lambda writes the receivers' results into the local variable. Callers treat a
            // null or empty collection as "no answer".
            ClientControl.Instance.CallOnUiThread(() =>
            {
                objects = EnvironmentManager.Instance.SendMessage(message);
            });
            return objects;
        }

        /// <summary>
        /// traverses a list of FQIDs to identify the First one that has a matching kind. (FQID of a view item corresponds to Camera ID).
        /// </summary>
        /// <param name="items"></param>
        /// <param name="kind"></param>
        /// <returns></returns>
        private FQID GetFirstOfKind(List<Item> items, Guid kind)
        {
            // Returns null for a null list or when no item has the requested kind. Otherwise it
            // returns the FQID of the first match in list order.
            if (items != null)
            {
                foreach (Item item in items)
                {
                    if (item.FQID.Kind == kind)
                    {
                        return item.FQID;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Sendet Kommando zum Schliessen der Messageboxcams
        /// </summary>
        /// <param name="sCameraIdList">Liste der Kameras</param>
        public void closeWindow(string[] sCameraIdList, System.Drawing.Rectangle rect = default, string sViewName = "")
        {
              try
              {
                  // Does nothing until showWindow has stored a window.
                  if (m_FQIDwindowActual != null)
                    {
                        MultiWindowCommandData mwcData;
                        // The length is read before the branches so that Array.Clear below covers
                        // the whole stored list.
                        int iAnz = m_saCameraIdListActual.Count();
                        mwcData = new MultiWindowCommandData();
                        mwcData.Window = m_FQIDwindowActual;
                        if (bHideWindow)
                        {
                            // The "0x0" key keeps the empty view apart from the keys that
                            // showWindow uses. The view is given the 1x1 layout and is named
                            // sViewName with no layout prefix.
                            string sLayout = "0x0";

                            if (m_dLayoutViewAndLayoutItem.ContainsKey(sLayout) == false)
                            {
                                m_dLayoutViewAndLayoutItem[sLayout] = (ViewAndLayoutItem)Global.@global.Instance.m_ciGroupItemNew.AddChild(sViewName, Kind.View, FolderType.No);
                                m_dLayoutViewAndLayoutItem[sLayout].Layout = Global.@global.Instance.m_dLayouts["1x1"];
                                // Both calls run only the first time the empty view is created.
                                // The view is saved before the temporary group is marked as
                                // modified.
                                ClientControl.Instance.CallOnUiThread(() =>
                                {
                                    m_dLayoutViewAndLayoutItem[sLayout].Save();
                                    
                                });
                                ClientControl.Instance.CallOnUiThread(() =>
                                {
                                    Global.@global.Instance.m_ciTempGroupItem.PropertiesModified();
                                });
                            }


                            // The view is swapped only if the window is not already showing the
                            // empty view. Otherwise the code goes straight to the minimize step.
                            if (!ReferenceEquals(m_ViewAndLayoutItemActual, m_dLayoutViewAndLayoutItem[sLayout]))
                            {
                                // Uses the rectangle stored by the last showWindow call; the rect
                                // parameter is not read.
                                mwcData.X = m_rectWindow.Location.X;
                                mwcData.Y = m_rectWindow.Location.Y;
                                mwcData.Height = m_rectWindow.Size.Height;
                                mwcData.Width = m_rectWindow.Size.Width;

                                m_ViewAndLayoutItemActual = m_dLayoutViewAndLayoutItem[sLayout];
                                mwcData.View = m_ViewAndLayoutItemActual.FQID;
                                mwcData.MultiWindowCommand = "SetViewInWindow";

                                SendMessageOnUiThread(new Message(MessageId.SmartClient.MultiWindowCommand, mwcData));

                                Dictionary<string, string> properties = new Dictionary<string, string>();

                                ClientControl.Instance.CallOnUiThread(() =>
                                {
                                    // Puts an empty built-in item at index 0 of the one-slot view,
                                    // so the hidden window shows no camera.
                                    m_dLayoutViewAndLayoutItem[sLayout].InsertBuiltinViewItem(0, ViewAndLayoutItem.EmptyBuiltinId, properties);
                                });
                            }

                            mwcData.MultiWindowCommand = "MinimizeWindow";
                            SendMessageOnUiThread(new Message(MessageId.SmartClient.MultiWindowCommand, mwcData));

                            m_bViewMinimized = true;
                        }
                        else
                        {
                            // Clearing both fields makes the next showWindow find no window, so it
                            // opens a new floating window.
                            mwcData.MultiWindowCommand = "CloseSelectedWindow";
                            m_ViewAndLayoutItemActual = null;
                            m_FQIDwindowActual = null;
                        }
                        // Zeroes the stored copy of the id list. The next showWindow then differs
                        // from it and sends the cameras again.
                        Array.Clear(m_saCameraIdListActual, 0, iAnz);
                        // On the hide path the command is still "MinimizeWindow", so it is sent a
                        // second time here. On the close path, this send is what delivers
                        // "CloseSelectedWindow".
                        ClientControl.Instance.CallOnUiThread(() =>
                        {
                            EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.MultiWindowCommand, mwcData));
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and swallowed, so fields set before the failure keep
                    // their new values.
                    Trace.WriteLine("AlarmCams::closeWindow " + ex.ToString());
                }
            }

        /// <summary>
        /// Sendet Kommando zum Oeffnen der Messgae cams 
        /// </summary>
        /// <param name="sCameraIdList">Liste der Kameras</param>
        /// <param name="rect">MessageBox cams Fenstelung</param>
        /// <param name="sViewName">Ansichtsname</param>
        public void buildWindow(string[] sCameraIdList, System.Drawing.Rectangle rect, string sViewName)
        {
           // Passes its arguments unchanged to showWindow.
           showWindow(sCameraIdList, rect, sViewName);
        }


    
        public void showWindow(string[] saCameraIdList, System.Drawing.Rectangle viewRect, string sViewName)
        {
            try
            {
                // The temporary group and its "show" folder are created once and stored on the
                // shared global instance. Every later view is added under that folder.
                if (Global.@global.Instance.m_ciTempGroupItem == null)
                {
                    Global.@global.Instance.m_ciTempGroupItem = ClientControl.Instance.CreateTemporaryGroupItem("DALTEDOR");
                }

                if (Global.@global.Instance.m_ciGroupItemNew == null)
                {
                    Global.@global.Instance.m_ciGroupItemNew = Global.@global.Instance.m_ciTempGroupItem.AddChild("show", Kind.View, FolderType.UserDefined);

                }

                bool sameCameras = false;
                // SequenceEqual throws if saCameraIdList is null. A copy is stored, since
                // closeWindow zeroes it.
                if (saCameraIdList.SequenceEqual(m_saCameraIdListActual))
                {
                    sameCameras = true;
                }
                else
                {
                    m_saCameraIdListActual = saCameraIdList.ToArray();
                }

                bool sameSize = false;
                // The comparison is made before the field is overwritten. Rectangle equality
                // checks both location and size.
                if (m_rectWindow == viewRect)
                {
                    sameSize = true;
                }
                m_rectWindow = viewRect;



                if (bHideWindow == false)
                {
                    closeWindow(saCameraIdList, viewRect, sViewName);
                }

                MultiWindowCommandData mwcData;
                mwcData = new MultiWindowCommandData();
                mwcData.PlaybackSupportedInFloatingWindow = false;
                int iNumberOfCams = 0;
                bool windowExists = false;
                // A stored window counts only if the configuration still holds it. If it has been
                // removed, a new floating window is opened instead.
                if ((m_FQIDwindowActual != null) && (Configuration.Instance.GetItem(m_FQIDwindowActual.ObjectId, Kind.Window) != null))
                {
                    windowExists = true;
                }

                bool needSendMessage = true;

                // Send message ONLY when not the same as before or first time on the wall (no window)

                if (windowExists)
                {
                    mwcData.Window = m_FQIDwindowActual;
                    // When both the cameras and the rectangle are unchanged, only RestoreWindow is
                    // sent further down.
                    if (sameCameras && sameSize)
                    {
                        // unchanged
                        needSendMessage = false;
                    }
                    else
                    {
                        mwcData.MultiWindowCommand = "SetViewInWindow";
                    }
                }
                else
                {
                    // A new window opens at viewRect through the first configured window.
                    mwcData.MultiWindowCommand = "OpenFloatingWindow";
                    mwcData.Window = m_FirstWindowFQID;
                    mwcData.X = viewRect.Location.X;
                    mwcData.Y = viewRect.Location.Y;
                    mwcData.Height = viewRect.Size.Height;
                    mwcData.Width = viewRect.Size.Width;
                }

                if (needSendMessage)
                {
                    iNumberOfCams = saCameraIdList.Count();
                    // An empty list returns before RestoreWindow, and m_bViewMinimized keeps its
                    // current value.
                    if (iNumberOfCams < 1) { return; }

                    string sLayout = Global.@global.Instance.getSymLayout(iNumberOfCams);
                    Rectangle[] layout;
                    // If the symmetric layout name has no entry, the 1x1 layout is used and only
                    // the first camera is placed.
                    if (Global.@global.Instance.m_dLayouts.ContainsKey(sLayout))
                    {
                        layout = Global.@global.Instance.m_dLayouts[sLayout];
                    }
                    else
                    {
                        layout = Global.@global.Instance.m_dLayouts["1x1"];
                        iNumberOfCams = 1;
                    }

                    // The cache key is the requested layout name even when the 1x1 layout was used
                    // instead, and the view is named "[key] sViewName".
                    if (!m_dLayoutViewAndLayoutItem.ContainsKey(sLayout)) 
                    {
                        m_dLayoutViewAndLayoutItem[sLayout] = (ViewAndLayoutItem)Global.@global.Instance.m_ciGroupItemNew.AddChild("[" + sLayout + "] " + sViewName, Kind.View, FolderType.No);
                        m_dLayoutViewAndLayoutItem[sLayout].Layout = layout;
                        ClientControl.Instance.CallOnUiThread(() =>
                        {
                            m_dLayoutViewAndLayoutItem[sLayout].Save();
                        });
                        ClientControl.Instance.CallOnUiThread(() =>
                        {
                            Global.@global.Instance.m_ciTempGroupItem.PropertiesModified();
                        });
                    }

                    m_ViewAndLayoutItemActual = m_dLayoutViewAndLayoutItem[sLayout];


                    Dictionary<string, string> properties = new Dictionary<string, string>();
                    // Fills slots 0 to iNumberOfCams-1 in list order. The properties dictionary is
                    // cleared and refilled for each slot.
                    for (int i = 0; i < iNumberOfCams; i++)
                    {
                        properties.Clear();
                        properties.Add("CameraId", saCameraIdList[i]);
                        try
                        {
                            ClientControl.Instance.CallOnUiThread(() =>
                            {
                                m_ViewAndLayoutItemActual.InsertBuiltinViewItem(i, ViewAndLayoutItem.CameraBuiltinId, properties);
                            });
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("AlarmCams::buldWindows()InsertBuiltinViewItem Exception" + ex.ToString());
                            // A failed insert returns without sending the view and without
                            // restoring the window.
                            return;
                        }
                    }

                    mwcData.View = m_ViewAndLayoutItemActual.FQID;
                    // The first returned object becomes the window identity if it is an FQID.
                    // Otherwise the `as` cast stores null.
                    var stringObject = SendMessageOnUiThread(new Message(MessageId.SmartClient.MultiWindowCommand, mwcData));
                    if ((stringObject != null) && (stringObject.Count > 0))
                    {
                        m_FQIDwindowActual = stringObject[0] as FQID;
                    }
                }

                // Reuses the same command data. For a newly opened window its Window field is
                // still the first configured window, not the FQID that was just returned.
                mwcData.MultiWindowCommand = "RestoreWindow";

                SendMessageOnUiThread(new Message(MessageId.SmartClient.MultiWindowCommand, mwcData));

                m_bViewMinimized = false;
            }
            catch (Exception ex)
            {
                // Logged and swallowed, as in closeWindow.
                Trace.WriteLine("AlarmCams::buildWindow(string[] sCameraIdList, String sTimeStamp, int preSeconds = 10, int postSeconds = 30)\n " + ex.ToString()); 
            }
        }
    }
}
