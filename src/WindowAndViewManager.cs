/*
 * Keeps one shared registry of named alarm display targets, each paired with a screen rectangle,
 * and sends alarm commands out to them. Names registered through addQuadAlarmWindow get a
 * quadAlarm, and names registered through addAlarmCamsWindow get an alarmCams. Both kinds store
 * their rectangle in the same rectangle map, which the build and close calls later look up by
 * name. Camera lists meant for alarmCams that arrive before any such view exists are held and
 * replayed when the first one is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform;
using System.Drawing;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.Client;
using VideoOS.Platform.ConfigurationItems;


namespace DALTEDOR
{
    public class windowAndViewManager
    {
        

        /// <summary>
        /// Created on the first read of Instance and kept for the life of the process.
        /// </summary>
        private static windowAndViewManager instance;
        /// <summary>
        /// Camera list that buildAlarmCamsWindows holds while no alarmCams view exists; it is
        /// emptied once replayed or on close.
        /// </summary>
        private string[] m_saLastAlarmCameraIds = new string[0];


        private windowAndViewManager()
        {
        }



        /// <summary>
        /// Shared by both view kinds, so a name used for both kinds refers to a single rectangle.
        /// </summary>
        private Dictionary<string, Rectangle> m_mWindowsRects = new Dictionary<string, Rectangle>();
        private Dictionary<string, alarmCams> m_dAlarmCamsViews = new Dictionary<string, alarmCams>();
        private Dictionary<string, quadAlarm> m_dQuadAlarmViews = new Dictionary<string, quadAlarm>();


        public static windowAndViewManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new windowAndViewManager();
                }
                return instance;
            }
        }

        ~windowAndViewManager()
        {
        }











        /// <summary>
        /// An unknown name gives an all-zero rectangle rather than throwing.
        /// </summary>
        public Rectangle getWindowRect(String name)
        {
            if (m_mWindowsRects.ContainsKey(name))
                return m_mWindowsRects[name];
            else
                return new Rectangle();
        }





        /// <summary>
        /// Quad views never report minimized, alarmCams views report their own flag, and names
        /// found in neither map give false.
        /// </summary>
        public bool isMinimized(String name)
        {
            if (m_dQuadAlarmViews.ContainsKey(name))
                return false;

            if (m_dAlarmCamsViews.ContainsKey(name))
                return m_dAlarmCamsViews[name].m_bViewMinimized;

            return false;
        }




        //Set Rect for Name
        public bool setWindowRect(String name, Rectangle rect)
        {
            m_mWindowsRects[name] = rect;
            return true;
        }






        /// <summary>
        /// Quad windows are minimized before the alarmCams windows are closed.
        /// </summary>
        public void closeAlarmWindows()
        {
            closeQuadAlarmWindows();
            closeAlarmCamsWindows();
        }






        /// <summary>
        /// Unescapes repeatedly until the string stops changing, so multiply encoded input is fully
        /// decoded; for example "%2520" becomes "%20" and then a space.
        /// </summary>
        private static string DecodeUrlString(String url)
        {
            string newUrl;
            while ((newUrl = Uri.UnescapeDataString(url)) != url)
                url = newUrl;
            return newUrl;
        }







        /// <summary>
        /// Adding a name that already exists keeps its quadAlarm and only replaces the rectangle.
        /// </summary>
        public void addQuadAlarmWindow(string name, Rectangle rect)
        {
            if (!m_dQuadAlarmViews.ContainsKey(name))
                m_dQuadAlarmViews[name] = new quadAlarm(this);


            m_mWindowsRects[name] = rect;
            return;
        }

        public void closeQuadAlarmWindows()
        {
            foreach (string name in m_dQuadAlarmViews.Keys)
            {
                m_dQuadAlarmViews[name].closeWindow("", new string[0], "", new Rectangle(), 10, 30);
            }

            return;
        }

        public void buildQuadAlarmWindows(string[] sCameraIdList, String sTimeStamp, bool bStart, int preSeconds = 10, int postSeconds = 30)
        {
            foreach (string name in m_dQuadAlarmViews.Keys)
            {
                // The rectangle lookup cannot miss, because addQuadAlarmWindow stores the
                // rectangle together with the view.
                m_dQuadAlarmViews[name].buildWindow(name, sCameraIdList, sTimeStamp, bStart ,m_mWindowsRects[name], preSeconds, postSeconds);
            }
            return;
        }



        public void addAlarmCamsWindow(string name, Rectangle rect)
        {
            if (!m_dAlarmCamsViews.ContainsKey(name))
                m_dAlarmCamsViews[name] = new alarmCams(this);


            m_mWindowsRects[name] = rect;


            // Replays a camera list that arrived before any alarmCams view existed, then clears it
            // so it is shown only once.
            if (m_saLastAlarmCameraIds.Count() > 0)
                buildAlarmCamsWindows(m_saLastAlarmCameraIds);


            m_saLastAlarmCameraIds = new string[0];
            return;
        }

        public void closeAlarmCamsWindows()
        {
            // With no views there is nothing to close, but the held list is dropped so a later add
            // does not show an old alarm.
            if (m_dAlarmCamsViews.Count == 0)
            {
                m_saLastAlarmCameraIds = new string[0];
            }
            else
            {
                foreach (string name in m_dAlarmCamsViews.Keys)
                {
                    m_dAlarmCamsViews[name].closeWindow(new string[0], m_mWindowsRects[name], name);
                }
            }

            return;
        }

        public void buildAlarmCamsWindows(string[] sCameraIdList)
        {
            if (m_dAlarmCamsViews.Count == 0)
            {
                // Only the latest list is kept; any list held earlier is replaced.
                m_saLastAlarmCameraIds = sCameraIdList;

            }
            else
            {
                foreach (string name in m_dAlarmCamsViews.Keys)
                {

                    m_dAlarmCamsViews[name].buildWindow(sCameraIdList, m_mWindowsRects[name], name);
                }
            }
            return;
        }










    }
}
