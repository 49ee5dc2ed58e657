/*
 * Decodes SUT datagrams into button presses and PTZ commands for SutController. SUT_Datagram reads
 * the bytes in pairs: an even-indexed byte with the high bit set is a header that gives the
 * terminal number and the variable-speed flags, and an odd-indexed byte without the high bit is
 * the data. Data codes become button numbers, fixed-speed letters or joystick moves, which are
 * built into strings such as "X1" or "K1H3V5" and passed to PTZ_Kommando. PTZ_Kommando parses
 * those strings with Ergebnis_Pos into pan, tilt and zoom values and calls prPtz on the
 * controller. The key and joystick state lives in static fields, so it carries over between
 * datagrams and is shared by all instances.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Windows;
using System.Collections.Generic;
using System.Linq;

namespace DALTEDOR {
    public class SutTranslator
    {
        public static int SUT_ListeningPort = 7000;

        public static string SUT_Ip = "";

        public static int max_term = 32;

        public static bool SUT_First = false;

        public static bool kommando_debug = true;

        public static bool error_debug = true;

        public static bool extreme_debug = false;

        /// <summary>
        /// Bits 64 and 32 of the last header byte, so the value is 0, 64 or 96. A value of 0 means
        /// the data bytes are key codes; otherwise they are joystick positions.
        /// </summary>
        public static int term_var = 0;

        /// <summary>
        /// A space means that no zoom or pan/tilt movement is active. A fixed-speed key sets these
        /// fields, and a stop command resets them to a space.
        /// </summary>
        public static char term_zoom_befehl = ' ';

        public static char term_pt_befehl = ' ';

        public static int term_eingabe = 0;

        public static int term_kamera = 0;

        /// <summary>
        /// Direction bits from the previous joystick byte: up comes from header bit 32 and right
        /// from data bit 8. They are compared with the new bits to detect a reversal.
        /// </summary>
        public static bool term_joy_up = false;

        public static bool term_joy_right = false;

        /// <summary>
        /// Previous joystick magnitudes. Pan is the data byte divided by 16 and tilt is its low
        /// three bits, so both lie in 0..7 because data bytes are below 128.
        /// </summary>
        public static int term_joy_pan = 0;

        public static int term_joy_tilt = 0;

        /// <summary>
        /// Recomputed for each joystick byte from how the magnitudes changed since the previous
        /// byte.
        /// </summary>
        public static bool term_tilt_dec = false;

        public static bool term_tilt_inc = false;

        public static bool term_pan_dec = false;

        public static bool term_pan_inc = false;

        private SutController m_pSutController;

        /// <summary>
        /// Last command letter sent for each camera number; "T" means a stop was sent. The
        /// dictionary is static and shared.
        /// </summary>
        public static IDictionary<int, string> KameraPTZ = new Dictionary<int, string>();
        /// <summary>
        /// Maps key codes to button numbers for buttonPressed. Codes missing from the map are
        /// ignored, and because Add throws on a duplicate key, each code can appear only once.
        /// </summary>
        public IDictionary<int, int> m_mInternToExtern = new Dictionary<int, int>();


        public SutTranslator(SutController sutController) 
        { 
            m_pSutController = sutController;

            //--
            //--   Eingaben 
            //--

            m_mInternToExtern.Add(17, 1);
            m_mInternToExtern.Add(18, 2);
            m_mInternToExtern.Add(19, 3);
            m_mInternToExtern.Add(20, 4);
            m_mInternToExtern.Add(21, 5);
            m_mInternToExtern.Add(26, 6);
            m_mInternToExtern.Add(27, 7);
            m_mInternToExtern.Add(28, 8);
            m_mInternToExtern.Add(22, 9);
            m_mInternToExtern.Add(23, 10);
            m_mInternToExtern.Add(24, 11);
            m_mInternToExtern.Add(25, 12);
            m_mInternToExtern.Add(16, 13);
            m_mInternToExtern.Add(29, 14);
            m_mInternToExtern.Add(30, 15);
            m_mInternToExtern.Add(31, 16);
            m_mInternToExtern.Add(33, 17);
            m_mInternToExtern.Add(34, 18);
            m_mInternToExtern.Add(35, 19);
            m_mInternToExtern.Add(36, 20);
            m_mInternToExtern.Add(37, 21);
            m_mInternToExtern.Add(42, 22);
            m_mInternToExtern.Add(43, 23);
            m_mInternToExtern.Add(44, 24);
            m_mInternToExtern.Add(38, 25);
            m_mInternToExtern.Add(39, 26);
            m_mInternToExtern.Add(40, 27);
            m_mInternToExtern.Add(41, 28);
            m_mInternToExtern.Add(32, 29);
            m_mInternToExtern.Add(45, 30);
            m_mInternToExtern.Add(46, 31);
            m_mInternToExtern.Add(47, 32);
            m_mInternToExtern.Add(48, 51);
            m_mInternToExtern.Add(53, 52);
            m_mInternToExtern.Add(55, 53);
            m_mInternToExtern.Add(58, 54);
            m_mInternToExtern.Add(59, 61);
            m_mInternToExtern.Add(61, 62);
            m_mInternToExtern.Add(62, 63);
            m_mInternToExtern.Add(63, 64);
        }

        /// <summary>
        /// Requires at least two bytes, since bytes[0] and bytes[1] are logged before the loop and
        /// fewer would throw an IndexOutOfRangeException.
        /// </summary>
        public void SUT_Datagram(string IP, byte[] bytes)
        {
            Funktionen funktionen = new Funktionen();

            bool complete_out = true;

            char befehl = 'a';

            bool invert_tilt = false;

            bool invert_pan = false;

            Global.@global.Instance.addToLog("SUT50: " + bytes[0].ToString() + " : " + bytes[1].ToString());
            Trace.WriteLine("SUT50 data: " + bytes[0].ToString() + " : " + bytes[1].ToString());

            // Stays 1 until a header byte is seen, and afterwards holds the low five bits of the
            // latest header.
            int terminal = 1;
            byte eingabe = 0;
            byte[] msg = new byte[16];
            for (int i = 0; i < bytes.Length; i++)
            {
                eingabe = bytes[i];
                // Example header bytes: 227 gives terminal 3 with term_var 96, 195 gives terminal
                // 3 with term_var 64, and 131 gives terminal 3 with term_var 0. Resetting befehl
                // to 'a' marks that no command has been chosen yet.
                if ((i %2 == 0) &&(( eingabe & 128) > 0))
                {
                    terminal = (eingabe & 31);
                    if ((eingabe & 64) > 0) { term_var = (eingabe & 96); } else { term_var = 0; }
                    befehl = 'a';
                }
                // Bytes that match neither the header test nor the data test are skipped.
                if ((i % 2 == 1) && ((eingabe & 128) == 0))
                {
                    // The camera is set to 1 for every data byte, so every command targets camera
                    // 1 and the later term_kamera > 0 checks hold.
                    term_kamera = 1;
                    term_eingabe = eingabe;
                    if (term_var == 0)
                    {
                        // Code 0 means a key was released. If a movement is active, "T1" is sent
                        // to stop it, unless the controller's m_bEingabe_pos flag is set; that
                        // flag is cleared on every release either way.
                        if (term_eingabe == 0)
                        {
                            //--
                            //--   Stop PTZ befehl wenn eine Taste losgelassen wurde
                            //--
                            if ((term_pt_befehl != ' ') || (term_zoom_befehl != ' '))
                            {
                                if ((m_pSutController.m_bEingabe_pos == false) && (term_kamera > 0))
                                {
                                    befehl = 'T';
                                    if (complete_out) { Global.@global.Instance.addToLog("PTZ STOPP:" + befehl.ToString() + term_kamera.ToString()); }
                                    PTZ_Kommando(befehl.ToString() + term_kamera.ToString(), terminal);
                                    term_pt_befehl = ' ';
                                    term_zoom_befehl = ' ';
                                }
                            }
                            m_pSutController.m_bEingabe_pos = false;
                        }

                        //--
                        //--  Schalter senden
                        //--
                        if ((term_eingabe >= 16) && (term_eingabe < 64))
                        {
                            Global.@global.Instance.addToLog("Eingabe:\t\t\t\t\t\t" + term_eingabe.ToString());
                            if (m_mInternToExtern.ContainsKey(term_eingabe))
                            {
                                m_pSutController.buttonPressed(m_mInternToExtern[term_eingabe]);
                            }
                        }

                        //--
                        //--  fixed speed PTZ 
                        //--
                        if ((term_eingabe >= 49) && (term_eingabe <= 63) && (term_kamera > 0))
                        {
                            if (term_eingabe == 49) { befehl = 'X'; }     /* 49 */
                            if (term_eingabe == 50) { befehl = 'Y'; }     /* 50 */
                            if (term_eingabe == 52) { befehl = 'L'; }     /* 52 */
                            if (term_eingabe == 56) { befehl = 'J'; }     /* 56 */
                            if (term_eingabe == 51) { befehl = 'Z'; }     /* 51 */
                            if (term_eingabe == 54) { befehl = 'U'; }     /* 54 */
                            if (term_eingabe == 60) { befehl = 'R'; }     /* 60 */
                            if (term_eingabe == 57) { befehl = 'K'; }     /* 57 */


                            // Pan/tilt letters are stored in term_pt_befehl. Zoom codes are
                            // checked only if no pan/tilt letter matched, and their letter goes to
                            // term_zoom_befehl.
                            if (befehl != 'a')
                            {
                                term_pt_befehl = befehl;
                            }

                            if (befehl == 'a')
                            {
                                if (term_eingabe == 59) { befehl = 'D'; }     /* 59 */
                                if (term_eingabe == 61) { befehl = 'N'; }     /* 61 */
                                if (befehl != 'a')
                                {
                                    term_zoom_befehl = befehl;
                                }
                            }

                            //--
                            //--   Kurzwahltasten 
                            //--
                            if (befehl == 'a')
                            {
                                if (term_eingabe == 63)
                                {
                                    if (Global.@global.Instance.DefinedCamera_left > 0)
                                    {
                                        m_pSutController.showCamera(Global.@global.Instance.DefinedCamera_left);
                                    }
                                    else
                                    {
                                        m_pSutController.switchViewItem(false);
                                    }
                                }
                                if (term_eingabe == 62)
                                {
                                    if (Global.@global.Instance.DefinedCamera_right > 0)
                                    {
                                        m_pSutController.showCamera(Global.@global.Instance.DefinedCamera_right);
                                    }
                                    else
                                    {
                                        m_pSutController.switchViewItem(true);
                                    }
                                }
                                // This return leaves the whole method, so any remaining byte pairs
                                // in the datagram are not processed. That includes codes such as
                                // 55 that have no letter.
                                return;
                            }
                            else
                            {
                                if (befehl != 'a')
                                {
                                    if (complete_out) { Global.@global.Instance.addToLog("PTZ FixSpeed:" + befehl.ToString() + term_kamera.ToString()); }
                                    // Sends the letter followed by the camera number, for example
                                    // "X1".
                                    PTZ_Kommando(befehl.ToString() + term_kamera.ToString(), terminal);
                                }
                            }
                        }
                    }
                    else
                    {

                        //--
                        //--  variable speed PTZ
                        //--
                        if ((term_var & 64) > 0)
                        {
                            //--
                            //--   zoom inc/dec entdecken. 
                            //--
                            if ((term_eingabe & 7) > 0)
                            {
                                if (((term_var & 32) > 0) && (term_joy_up == false)) { invert_tilt = true; }
                                if (((term_var & 32) == 0) && (term_joy_up == true)) { invert_tilt = true; }
                            }

                            //--
                            //--   pan inc/dec entdecken
                            //--
                            if (term_eingabe/16 > 0)
                            {
                                if (((term_eingabe & 8) > 0) && (term_joy_right == false)) { invert_pan = true; }
                                if (((term_eingabe & 8) == 0) && (term_joy_right == true)) { invert_pan = true; }
                            }

                            //--
                            //--   prüfen on das joystick oberes teil noch gedrückt ist.
                            //--
                            if ((term_var & 32) > 0) { term_joy_up = true; } else { term_joy_up = false; }

                            //--
                            //--  prüfen on das joystick rechtes teil noch gedrückt ist. 
                            //--
                            if  ((term_eingabe & 8) > 0)  { term_joy_right = true; } else { term_joy_right = false; }

                            term_tilt_dec = false;
                            term_tilt_inc = false;
                            term_pan_inc = false;
                            term_pan_dec = false;

                            //--
                            //--  check if tilt oder pan lässt nach. 
                            //--
                            if (term_joy_pan < term_eingabe / 16) { term_pan_inc = true; }
                            if (term_joy_pan > term_eingabe / 16) { term_pan_dec = true; }

                            if (term_joy_tilt < (term_eingabe & 7)) { term_tilt_inc = true; }
                            if (term_joy_tilt > (term_eingabe & 7)) { term_tilt_dec = true; }

                            //--
                            //--  alte position erneuern. 
                            //--
                            term_joy_tilt = (term_eingabe & 7);
                            term_joy_pan = term_eingabe / 16;

                            if (term_kamera > 0)
                            {
                                //--
                                //--   sett stopwindow auf leer wenn joystick auf nulposition.
                                //--
                                if ((term_joy_tilt == 0) && (term_joy_pan == 0))
                                {
                                    if ((term_pt_befehl != ' ') && (term_pt_befehl != 'P'))
                                    {
                                        befehl = 'T';
                                        term_pt_befehl = ' ';
                                    }
                                }

                                //--
                                //-- variable speed , wird auspgswert je seite umgesetzt.
                                //--
                                if (invert_tilt ||invert_pan || term_pan_inc || term_pan_dec || term_tilt_dec || term_tilt_inc)
                                {
                                    if ((term_joy_tilt == 0) && (term_joy_pan > 0) && (term_joy_right))
                                    {
                                        befehl = 'Y';
                                    }
                                    else if ((term_joy_tilt == 0) && (term_joy_pan > 0) && (term_joy_right == false))
                                    {
                                        befehl = 'J';
                                    }
                                    else if ((term_joy_tilt > 0) && (term_joy_pan == 0) && (term_joy_up == false))
                                    {
                                        befehl = 'L';
                                    }
                                    else if ((term_joy_tilt > 0) && (term_joy_pan == 0) && (term_joy_up))
                                    {
                                        befehl = 'X';
                                    }
                                    else if ((term_joy_tilt > 0) && (term_joy_pan > 0) && (term_joy_up == false) && (term_joy_right))
                                    {
                                        befehl = 'U';
                                    }
                                    else if ((term_joy_tilt > 0) && (term_joy_pan > 0) && (term_joy_up) && (term_joy_right))
                                    {
                                        befehl = 'Z';
                                    }
                                    else if ((term_joy_tilt > 0) && (term_joy_pan > 0) && (term_joy_up == false) && (term_joy_right == false))
                                    {
                                        befehl = 'R';
                                    }
                                    else if ((term_joy_tilt > 0) && (term_joy_pan > 0) && (term_joy_up)&&(term_joy_right == false))
                                    {
                                        befehl = 'K';
                                    }
                                }
                                // term_pt_befehl > '\0' is also true for a space, so with a
                                // centred joystick and no letter chosen, a stop is sent whenever
                                // the stored command is not '\0'.
                                if ((befehl == 'a') && (term_joy_pan == 0) && (term_joy_tilt == 0) && (term_pt_befehl > '\0'))
                                {
                                    befehl = 'T';
                                    if (complete_out) { Global.@global.Instance.addToLog("STOPP"+ KameraPTZ[term_kamera]); }
                                }

                                if (befehl != 'a')
                                {
                                    if (complete_out) { Global.@global.Instance.addToLog("PTZ Variable Speed:" + befehl.ToString() + term_kamera.ToString()); }
                                    // Example: header 227 followed by data 53 gives up true, pan
                                    // 3, tilt 5 and right false, so the letter is 'K' and "K1H3V5"
                                    // is sent.
                                    PTZ_Kommando(befehl.ToString() + term_kamera.ToString() + "H" + term_joy_pan.ToString() + "V" + term_joy_tilt.ToString(), terminal);
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>Sends a PTZ Command to a camera and stores the info for later</summary>
        /// <param name="msg">The PTZ  Command</param>
        /// <param name="terminal_id">the id for the message sender</param>
        /// <returns> None</returns>
        public void PTZ_Kommando(string msg, int terminal_id)
        {

            //--
            //--  filter zwecks endlosleife
            //--
            if ((msg.StartsWith("D")) || (msg.StartsWith("N")) || (msg.StartsWith("Y")) || (msg.StartsWith("L")) || (msg.StartsWith("J")) || (msg.StartsWith("X")) || (msg.StartsWith("H")) || (msg.StartsWith("Z")) || (msg.StartsWith("U")) || (msg.StartsWith("R")) || (msg.StartsWith("K")) || (msg.StartsWith("L")) || (msg.StartsWith("T")))
            {


                try
                {
                    // The first run of digits is the camera number, so "K1H3V5" gives 1. A string
                    // with no digits gives 0 and is ignored.
                    int kam_pos = Ergebnis_Pos(msg).Item1;
                    if (kam_pos > 0)
                    {
                        //--
                        //-- überprüfen auf H /Hpos Message.
                        //--
                        if (msg.StartsWith("H"))
                        {
                            m_pSutController.prPtzPos();
                        }
                        else
                        {
                            double pan = 0;
                            double tilt = 0;
                            double zoom = 0;
                            double s_schnitt = 0;

                            //--
                            //--   ptz stop wenn "T<nnn>" gefunden wird. 
                            //--
                            if (msg.Substring(0, 1) == "T")
                            {
                                KameraPTZ[kam_pos] = "T";
                                m_pSutController.prPtz();
                            }
                            else
                            {

                                //--
                                //-- die variable KameraPTZ und die PTZ-werte für speed setzen
                                //--

                                KameraPTZ[kam_pos] = msg.Substring(0, 1);
                                // The local tilt gets the Y/J direction, the local pan gets the
                                // X/L direction, and diagonals set both. m_bTiltInverse reverses
                                // the sign of pan for X, L and the diagonals.
                                if (KameraPTZ[kam_pos] == "Y") { tilt = 1; }
                                if (KameraPTZ[kam_pos] == "J") { tilt = -1; }

                                if (Global.@global.Instance.m_bTiltInverse)
                                {
                                    if (KameraPTZ[kam_pos] == "X") { pan = 1; }
                                    if (KameraPTZ[kam_pos] == "L") { pan = -1; }
                                }
                                else
                                {
                                    if (KameraPTZ[kam_pos] == "X") { pan = -1; }
                                    if (KameraPTZ[kam_pos] == "L") { pan = 1; }
                                }

                                if (Global.@global.Instance.m_bTiltInverse)
                                {
                                    if (KameraPTZ[kam_pos] == "Z") { tilt = 1; pan = 1; }
                                    if (KameraPTZ[kam_pos] == "U") { tilt = 1; pan = -1; }
                                    if (KameraPTZ[kam_pos] == "R") { tilt = -1; pan = -1; }
                                    if (KameraPTZ[kam_pos] == "K") { tilt = -1; pan = 1; }
                                }
                                else
                                {
                                    if (KameraPTZ[kam_pos] == "Z") { pan = -1; tilt = 1; }
                                    if (KameraPTZ[kam_pos] == "U") { tilt = 1; pan = 1; }
                                    if (KameraPTZ[kam_pos] == "R") { tilt = -1; pan = 1; }
                                    if (KameraPTZ[kam_pos] == "K") { tilt = -1; pan = -1; }
                                }

                                if (KameraPTZ[kam_pos] == "D") { zoom = 1; }
                                if (KameraPTZ[kam_pos] == "N") { zoom = -1; }

                                //--
                                //-- überprüfen auf variable speed 
                                //--
                                if (msg.Contains("H") && (msg.Contains("V")))
                                {
                                    int MaxJoy = Global.@global.Instance.DefinedMaxSpeed;
                                    int speedhor = MaxJoy;
                                    int speedvert = MaxJoy;

                                    //--
                                    //-- horizontal speed finden
                                    //--
                                    int z = msg.IndexOf("H");
                                    msg = msg.Substring(z, msg.Length - z);
                                    speedhor = Ergebnis_Pos(msg).Item1;

                                    //--
                                    //-- vertikale speed finden 
                                    //--
                                    z = msg.IndexOf("V");
                                    speedvert = Ergebnis_Pos(msg.Substring(z, msg.Length - z)).Item1;

                                    int MaxSpeed = Global.@global.Instance.MaxSpeed;

                                    //--
                                    //-- refaktoriern auf max speed.
                                    //--
                                    if (speedhor > MaxSpeed) { speedhor = MaxSpeed; }
                                    if (speedvert > MaxSpeed) { speedvert = MaxSpeed; }



                                    //--
                                    //-- variable speed -1 to 1 refaktorieren
                                    //--
                                    tilt = ((tilt / MaxJoy) * speedhor);
                                    pan = ((pan / MaxJoy) * speedvert);
                                    s_schnitt *= (Math.Abs(tilt) + Math.Abs(pan)) / 2;
                                }

                                if (kommando_debug)
                                {
                                    Global.@global.Instance.addToLog("H-Speed:" + tilt.ToString() + " V-Speed:" + pan.ToString() + "Schnitt-V:" + s_schnitt.ToString());
                                }


                                // Any non-zero axis starts a move with speeds equal to the
                                // absolute values, and the local tilt is written to PTZ.Pan. If
                                // all axes are zero, prPtz is called with no arguments.
                                if ((tilt != 0) || (pan != 0) || (zoom != 0))
                                {
                                    VideoOS.Platform.Messaging.PTZMoveStartCommandData2 PTZ;
                                    PTZ = new VideoOS.Platform.Messaging.PTZMoveStartCommandData2();
                                    // TryParse of the value's own ToString text copies the number
                                    // into the out field.
                                    double.TryParse(tilt.ToString(), out PTZ.Pan);
                                    double.TryParse(pan.ToString(), out PTZ.Tilt);
                                    double.TryParse(zoom.ToString(), out PTZ.Zoom);
                                    PTZ.PanSpeed = Math.Abs(tilt);
                                    PTZ.TiltSpeed = Math.Abs(pan);
                                    PTZ.ZoomSpeed = Math.Abs(zoom);

                                    //--
                                    //-- pan str ist der richtige reihenfolge.
                                    //--
                                    m_pSutController.prPtz(PTZ);
                                }
                                else
                                {
                                    m_pSutController.prPtz();
                                }
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    // Errors are shown in a message box and not rethrown.
                    MessageBox.Show("Error in variable speed PTZ <-  " + err.ToString());
                }
            }
        }

        public static Tuple<int, string, string> GetPerson()
        {
            return Tuple.Create(1, "Bill", "Gates");
        }

        /// <summary>
        /// Returns the first run of digits as an int, with 0 if there are none. It also returns the
        /// text after that run plus one more character, which is skipped. Example: "T12H3" gives
        /// (12, "3").
        /// </summary>
        public static Tuple<int, string> Ergebnis_Pos(string eingabe)
        {
            string result = "";
            int count = 0;
            bool match = false;
            int kam_pos = 0;
            // Non-digits before the first digit are counted and skipped. The first non-digit after
            // a digit is counted and then ends the loop.
            foreach (char element in eingabe)
            {
                if ((element >= '0') && (element <= '9'))
                {
                    result = result + element;
                    match = true;
                    count++;
                }
                else
                {
                    count++;
                    if (match) { break; }
                }
            }
            // With no digits, or digits too long for an int, TryParse leaves 0. Example: "H3V5"
            // gives (3, "5") and "V5" gives (5, "").
            int.TryParse(result, out kam_pos);
            return Tuple.Create(kam_pos, eingabe.Substring(count));
        }
    }
}
