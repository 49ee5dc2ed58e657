// Stands in for the video management client that hosts the plug-in: it loads a site into the SDK
// stand-in, creates the plug-in's definition and calls it as the client does at login and at exit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;
using Message = VideoOS.Platform.Messaging.Message;

namespace SmartClient
{
    public class Host
    {
        readonly string _sitePath;
        FileSystemWatcher _watcher;
        public DALTEDOR.DALTEDORDefinition Definition { get; private set; }

        public Host(string sitePath) { _sitePath = Path.GetFullPath(sitePath); }

        /// <summary>Loads the site, then Init on the definition and on each plug-in it offers.</summary>
        public void Start()
        {
            Site.Load(_sitePath, EnvironmentType.SmartClient);
            Definition = new DALTEDOR.DALTEDORDefinition();
            Definition.Init();
            foreach (var p in Definition.BackgroundPlugins) p.Init();
            foreach (var p in Definition.ViewItemPlugins) p.Init();
            foreach (var p in Definition.SidePanelPlugins) p.Init();
            _watcher = new FileSystemWatcher(Path.GetDirectoryName(_sitePath), Path.GetFileName(_sitePath)) { NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size | NotifyFilters.FileName };
            _watcher.Changed += (s, e) => Reload();
            _watcher.Created += (s, e) => Reload();
            _watcher.Renamed += (s, e) => Reload();
            _watcher.EnableRaisingEvents = true;
        }

        /// <summary>The site file changed: reload it and tell the plug-in.</summary>
        public void Reload()
        {
            try
            {
                Site.Load(_sitePath, EnvironmentType.SmartClient);
                Console.WriteLine("Site reloaded");
                EnvironmentManager.Instance.SendMessage(new Message("Server.ConfigurationChangedIndication"));
            }
            catch (Exception ex)
            {
                Console.WriteLine("Site not reloaded: " + ex.Message);
            }
        }

        /// <summary>The WinForms side panels; a WPF one is named on standard output instead.</summary>
        public List<Control> SidePanels()
        {
            var panels = new List<Control>();
            foreach (var p in Definition.SidePanelPlugins)
            {
                var control = p.GenerateUserControl();
                if (control == null)
                {
                    Console.WriteLine("Side panel '" + p.Name + "' is WPF: WPF does not run here");
                    continue;
                }
                control.Init();
                panels.Add(control);
            }
            return panels;
        }

        /// <summary>Close on the plug-ins, then on the definition, which shuts the plug-in down.</summary>
        public void Stop()
        {
            if (_watcher != null) _watcher.Dispose();
            foreach (var p in Definition.SidePanelPlugins) p.Close();
            foreach (var p in Definition.ViewItemPlugins) p.Close();
            foreach (var p in Definition.BackgroundPlugins) p.Close();
            Definition.Close();
        }
    }
}
