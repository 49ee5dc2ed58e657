using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.Client;


namespace DALTEDOR
{
    /// <summary>
    /// Holds a reference to the parent manager and helpers for sending on the UI thread. No view
    /// logic lives in it yet.
    /// </summary>
    public class viewMonitors
    {
        private windowAndViewManager m_pParent;

        public viewMonitors(windowAndViewManager pParent)
        {
            m_pParent = pParent;
        }

        ~viewMonitors()
        {

        }

        /// <summary>
        /// Sends a message that needs to be send on UI thread.
        /// It will return a Collection of objects that have been returned by the receivers of the message.
        /// </summary>
        /// <param name="message">The message to send</param>
        /// <returns></returns>
        private Collection<object> SendMessageOnUiThread(Message message)
        {
            Collection<object> objects = null;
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
    }
}
