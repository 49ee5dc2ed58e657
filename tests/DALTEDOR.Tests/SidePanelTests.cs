/*
 * These tests run the plug-in's side panels inside the real host window, as a user would. Each
 * test starts a host from INI texts, shows HostWindow on its own STA thread and finds the panel by
 * its type. It clicks buttons with PerformClick, while Answer's timer on the same thread replies
 * to each modal dialog that opens. Results are read from button texts, tooltips, sut.ini through
 * IniFile, and gateway output, and exceptions from the UI thread are rethrown on the test thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using DALTEDOR.Global;
using SmartClient;
using Xunit;

namespace DALTEDOR.Tests
{
    /// <summary>The side panels in the host window, clicked as a user does; the test answers the dialogs.</summary>
    public class SidePanelTests
    {
        /// <summary>
        /// Ls enables only the LogicServer, on 22391, and Sut enables only the SUT part. SutIni
        /// ends with an empty [Buttons] section, to which tests append lines of the form
        /// index=type_id_name.
        /// </summary>
        const string Ls = "[LogicServer]\r\nEnabled=True\r\nListeningPort=22391\r\n[SUT]\r\nEnabled=False\r\n";
        const string Sut = "[LogicServer]\r\nEnabled=False\r\n[SUT]\r\nEnabled=True\r\n";
        const string SutIni = "[SUT]\r\nListeningPort=22392\r\nLicensePort=22393\r\nDemoSecs=600\r\n[Buttons]\r\n";
        /// <summary>
        /// These ids lack their last digit, and the tests append 1 to 4.
        /// </summary>
        const string Cam = "c0000000-0000-0000-0000-00000000000", Ev = "e0000000-0000-0000-0000-00000000000";

        /// <summary>Starts the plug-in, shows the host window on an STA thread with a message loop and runs the body there; at most 60 s.</summary>
        static void InHostWindow(string daltedorIni, string sutIni, Action<Host, Form> body)
        {
            // The host starts on the test thread, and the finally block stops it even when the
            // window thread hangs or fails.
            var host = Plugin.Start(daltedorIni, sutIni);
            try
            {
                ExceptionDispatchInfo error = null;
                // Exceptions, including failed asserts, are captured on the UI thread and rethrown
                // here with their original stack, so they fail the test.
                var thread = new Thread(() =>
                {
                    var window = new HostWindow(host);
                    // DoEvents lets the shown window create its handles and lay out before the
                    // body finds controls. The window is closed on the thread that created it.
                    try { window.Show(); Application.DoEvents(); body(host, window); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { window.Close(); }
                }) { IsBackground = true };
                // WinForms windows and their modal dialogs need a single-threaded apartment.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                // The thread is a background thread, so a hung body that times out here does not
                // keep the test process alive.
                Assert.True(thread.Join(60000), "the panel hangs");
                if (error != null) error.Throw();
            }
            finally
            {
                host.Stop();
            }
        }

        static T Panel<T>(Form window) where T : Control
        {
            // This relies on the panel's Name being its type name. Single throws if there is no
            // match or more than one.
            return window.Controls.Find(typeof(T).Name, true).OfType<T>().Single();
        }

        /// <summary>
        /// A WinForms timer ticks only on the thread that created it. Keeping one per thread ties
        /// it to the window thread, whose modal dialog loops pump it while PerformClick is blocked.
        /// </summary>
        [ThreadStatic] static System.Windows.Forms.Timer timer;

        /// <summary>
        /// Answers the dialogs that open, one step each, as a user would: the text of a button clicks it, the name of
        /// an item picks it in the list and clicks OK, "x" closes the dialog. Returns the captions of the dialogs seen.
        /// </summary>
        static List<string> Answer(params string[] steps)
        {
            var seen = new List<string>();
            var queue = new Queue<string>(steps);
            // The previous timer is disposed, so leftover steps from an earlier call never answer
            // the new dialogs.
            if (timer != null) timer.Dispose();
            timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                // The Tag marks a dialog already answered from this list, so a dialog still
                // visible on the next tick, 100 ms later, gets no second step.
                if (form == null || queue.Count == 0 || seen.Count > 0 && form.Tag == (object)seen) return;
                form.Tag = seen;
                seen.Add(form.Text);
                string step = queue.Dequeue();
                var list = form.Controls.OfType<ListBox>().FirstOrDefault();
                // Buttons are searched on the form and one level of nested containers.
                var buttons = form.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>())).OfType<Button>();
                if (step == "x") form.Close();
                else if (list != null && step != "Cancel")
                {
                    list.SelectedItem = list.Items.Cast<object>().Single(i => i.ToString() == step);
                    ((Button)form.AcceptButton).PerformClick();
                }
                else buttons.First(b => b.Text.Replace("&", "") == step).PerformClick();
            };
            timer.Start();
            return seen;
        }

        [Fact]
        public void LsPanelShowsTheIniAndSendsTheFloatingWindowsOnYesOnly()
        {
            InHostWindow(Ls, null, (host, window) =>
            {
                var panel = Panel<LsSidePanelUserControl>(window);
                var port = (TextBox)panel.Controls["textBox1"];
                var ls = (CheckBox)panel.Controls["checkBox1"];
                var sut = (CheckBox)panel.Controls["cbSUT"];
                var button = (Button)panel.Controls["button1"];
                Assert.Equal("22391", port.Text);
                Assert.True(port.Visible && ls.Checked && !sut.Checked);
                Assert.False(port.Enabled || ls.Enabled || sut.Enabled);

                // With bStartMatrix off, the button must open no dialog.
                global.Instance.bStartMatrix = false;
                var seen = Answer("OK");
                button.PerformClick();
                Assert.Empty(seen);

                using (var gateway = new Gateway(22391))
                {
                    Assert.True(gateway.Ask("?SET^Search;2x2;1;0;0;800;600", "M^^Search^0^0^0^0"));
                    // Both dialogs are titled Fensterpositionen: a question, then a confirmation.
                    // After No, the 300 ms pause gives a send that must not happen time to arrive.
                    seen = Answer("No", "OK");
                    button.PerformClick();
                    Thread.Sleep(300);
                    Assert.Equal(new[] { "Fensterpositionen", "Fensterpositionen" }, seen);
                    Assert.DoesNotContain("^Search^0^0^800^600", gateway.Received);
                    seen = Answer("Yes", "OK");
                    button.PerformClick();
                    // The dialogs are modal, so PerformClick returns only after both are answered.
                    Assert.Equal(2, seen.Count);
                    Assert.True(Plugin.WaitFor(() => gateway.Received.Contains("^Search^0^0^800^600")), gateway.Received);
                }
            });
        }

        /// <summary>
        /// Button and tooltip lists share indices, and this reads the tooltip of button i.
        /// </summary>
        static string Tip(SutSidePanelUserControl panel, int i) { return panel.m_mToolTipList[i].GetToolTip(panel.m_mButtonList[i]); }

        [Fact]
        public void SutPanelLabelsTheGridFromSutIni()
        {
            // Button 1 holds a camera and button 4 an event. Button 5 holds a line that does not
            // match the type_id_name form.
            InHostWindow(Sut, SutIni + "1=K_" + Cam + "1_Entrance\r\n4=E_" + Ev + "1_Door forced\r\n5=broken\r\n", (host, window) =>
            {
                var panel = Panel<SutSidePanelUserControl>(window);
                // Buttons 28 to 32 are fixed functions with their own labels and tooltips. The
                // rest are labelled from sut.ini or by position.
                Assert.Equal(32, panel.m_mButtonList.Count);
                Assert.Equal(new[] { "C>", "C<", "N", "H", "D" }, Enumerable.Range(28, 5).Select(i => panel.m_mButtonList[i].Text));
                Assert.Equal(new[] { "Neueste Alarme schließen", "Älteste Alarme schließen", "Umschaltung numerisch / direkt", "(Heimat) Position", "Dunkelschaltung" },
                    Enumerable.Range(28, 5).Select(i => Tip(panel, i)));
                Assert.Equal(new[] { "K 1", "2", "E", "", "", "S", "C" }, new[] { 1, 2, 4, 5, 6, 25, 27 }.Select(i => panel.m_mButtonList[i].Text));
                Assert.Equal(new[] { "K Entrance [1]", "[2]", "E Door forced", "", "" }, new[] { 1, 2, 4, 5, 6 }.Select(i => Tip(panel, i)));
            });
        }

        [Fact]
        public void SutButtonIsAssignedThroughTypauswahlAndThePicker()
        {
            InHostWindow(Sut, SutIni, (host, window) =>
            {
                var panel = Panel<SutSidePanelUserControl>(window);
                var ini = new IniFile("sut.ini");
                // One string joins the dialog captions, the button's text, its tooltip and its INI
                // entry, so a single compare covers the whole result of a click.
                Func<int, string[], string> click = (i, steps) =>
                {
                    var seen = Answer(steps);
                    panel.m_mButtonList[i].PerformClick();
                    Assert.Equal(steps.Length, seen.Count);
                    return string.Join("|", seen) + "|" + panel.m_mButtonList[i].Text + "|" + Tip(panel, i) + "|" + ini.Read(i.ToString(), "Buttons");
                };
                Assert.Equal("Typauswahl|Kamera auf Taste|K.3|K Lobby 3|K_" + Cam + "3_Lobby", click(3, new[] { "Kameras", "Lobby" }));
                Assert.Equal("Typauswahl|Kamera auf Taste|K|K Yard|K_" + Cam + "4_Yard", click(4, new[] { "Kameras", "Yard" }));
                Assert.Equal("Typauswahl|Ereignis auf Taste|E|E Fence alarm|E_" + Ev + "2_Fence alarm", click(5, new[] { "Ereignisse", "Fence alarm" }));
                // A position is stored with its own id and name, followed by the id of its camera.
                Assert.Equal("Typauswahl|Position auf Taste|P|Pos. Barrier-|P_a0000000-0000-0000-0000-000000000002_Barrier_" + Cam + "2", click(6, new[] { "Positionen", "Barrier" }));
                // Deleting takes one dialog and removes the INI key entirely.
                Assert.Equal("Typauswahl|||", click(4, new[] { "Löschen" }));
                Assert.False(ini.KeyExists("4", "Buttons"));
                // Closing Typauswahl, or cancelling the picker, must keep button 5's earlier
                // assignment.
                Assert.Equal("Typauswahl|E|E Fence alarm|E_" + Ev + "2_Fence alarm", click(5, new[] { "x" }));
                Assert.Equal("Typauswahl|Kamera auf Taste|E|E Fence alarm|E_" + Ev + "2_Fence alarm", click(5, new[] { "Kameras", "Cancel" }));
            });
        }

        [Fact]
        public void QuickPopulateAndClearAllActOnYesOnly()
        {
            InHostWindow(Sut, SutIni + "27=E_" + Ev + "1_Door forced\r\n", (host, window) =>
            {
                var panel = Panel<SutSidePanelUserControl>(window);
                var ini = new IniFile("sut.ini");
                Action<string, string> click = (name, answer) =>
                {
                    var seen = Answer(answer);
                    panel.Controls.OfType<Button>().Single(b => b.Text == name).PerformClick();
                    Assert.Equal(new[] { name }, seen);
                };
                // Captures text, tooltip and INI value of buttons 1, 4, 5, 6, 7 and 27, so No
                // answers can be shown to change nothing.
                Func<string> state = () => string.Join("|", new[] { 1, 4, 5, 6, 7, 27 }.Select(i => panel.m_mButtonList[i].Text + ";" + Tip(panel, i) + ";" + ini.Read(i.ToString(), "Buttons")));
                string before = state();
                click("Quick Populate", "No");
                Assert.Equal(before, state());
                click("Quick Populate", "Yes");
                // After Quick Populate, buttons 1, 4, 5 and 6 hold the cameras and events in
                // order, 7 stays empty, and 27 keeps its event but its label and tooltip gain C.
                string populated = "K 1;K Entrance;K_" + Cam + "1_Entrance|K;K Yard;K_" + Cam + "4_Yard|E;E Door forced;E_" + Ev + "1_Door forced|E;E Fence alarm;E_" + Ev + "2_Fence alarm|;;|E C;E Door forced [C];E_" + Ev + "1_Door forced";
                Assert.Equal(populated, state());
                click("Clear All", "No");
                Assert.Equal(populated, state());
                click("Clear All", "Yes");
                // Clear All leaves only the position labels " 1" and " C", and the INI entries are
                // gone.
                Assert.Equal(" 1; 1;|;;|;;|;;|;;| C; C;", state());
            });
        }

        [Fact]
        public void LicenceKeyBoxShowsTheMacAndStoresAChangedKeyOnYesOnly()
        {
            // These global values survive between tests, so they are set before the host starts
            // and the key is reset at the end.
            global.Instance.LicenseKey = null;
            global.Instance.MacAddress = "00:11:22:33:44:55";
            InHostWindow(Sut, SutIni, (host, window) =>
            {
                var panel = Panel<SutSidePanelUserControl>(window);
                var box = panel.Controls.OfType<TextBox>().Single();
                var label = panel.Controls.OfType<Label>().Single();
                var ini = new IniFile("sut.ini");
                Func<string, string, string> type = (key, answer) =>
                {
                    var seen = Answer(answer, answer);
                    box.Focus();
                    box.Text = key;
                    // Moving focus away from the box and pressing Enter both submit the typed key.
                    // Enter goes through the protected OnKeyDown, which is reached by reflection.
                    if (answer == "Yes") panel.m_mButtonList[28].Focus(); // leaves the box
                    else typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(Keys.Return) });
                    Application.DoEvents();
                    return string.Join("|", seen) + "|" + box.Text + "|" + label.Text + "|" + ini.Read("Licensekey", "SUT");
                };
                Assert.Equal("00:11:22:33:44:55|Kennung:", box.Text + "|" + label.Text);
                Assert.Equal("Change Lisense|ANY-TEXT|Licensekey:|ANY-TEXT", type("ANY-TEXT", "Yes"));
                // After No, the box must fall back to the stored key.
                Assert.Equal("Change Lisense|ANY-TEXT|Licensekey:|ANY-TEXT", type("OTHER", "No"));
                // A newly generated panel must show the stored key, which proves that the key
                // outlived the control.
                var again = host.Definition.SidePanelPlugins.OfType<SutSidePanelPlugin>().Single().GenerateUserControl();
                Assert.Equal("ANY-TEXT|Licensekey:", again.Controls.OfType<TextBox>().Single().Text + "|" + again.Controls.OfType<Label>().Single().Text);
            });
            global.Instance.LicenseKey = null;
        }

        [Fact]
        public void AButtonAssignedInThePanelWorksFromTheDesk()
        {
            InHostWindow(Sut, SutIni, (host, window) =>
            {
                var panel = Panel<SutSidePanelUserControl>(window);
                Answer("Ereignisse", "Door forced");
                panel.m_mButtonList[4].PerformClick();
                Answer("Positionen", "Gate");
                panel.m_mButtonList[5].PerformClick();
                // The log is cleared so that only the desk presses below are checked. The position
                // button is expected to trigger its preset and to select tile 0 with camera 2.
                Plugin.ClearPrinted();
                host.Definition.m_pSutController.buttonPressed(4);
                host.Definition.m_pSutController.buttonPressed(5);
                Assert.True(Plugin.WaitFor(() => new[] { "TriggerCommand  to Door forced(" + Ev + "1)", "TriggerCommand  to Gate(a0000000-0000-0000-0000-000000000001)",
                    "SetSelectedViewItemCommand 0 camera=" + Cam + "2" }.All(Plugin.Printed.Contains)), Plugin.Printed);
            });
        }
    }
}
