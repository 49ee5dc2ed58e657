/*
 * Small string helpers: one turns a hexadecimal string into characters, the others left-pad a
 * number with zeros. The padding methods also leave their result in the ergebnis property.
 */
using System;
using VideoOS.Platform.Messaging;
using VideoOS.Platform;
using System.Windows.Forms;
using System.Text;


namespace DALTEDOR
{
        //################################################################################################################################################
    //
    //  Global Funktions
    //
    //################################################################################################################################################

    public class Funktionen
    {
        public string ergebnis { get; set; }

        public Funktionen()
        {
        }

        //--
        //--   Hexasxii-String --> String
        //--
        public string HexStringToString(string HexString)
        {
            string Ascii = "";
            // Each pair of hex digits gives one character code, so "414" yields one character and
            // the odd trailing digit is ignored. A non-hex pair throws a FormatException.
            for (int i = 0; i < HexString.Length / 2; i++)
            {
                int Value = Convert.ToInt32(HexString.Substring(i * 2, 2), 16);
                Ascii += char.ConvertFromUtf32(Value);
            }
            return Ascii;
        }

        //--
        //-- int as dreistellig ausgeben (1) --> 001
        //--
        public string Dreistellig(int eingabe)
        {
            ergebnis = "";
            // Adds one zero below 100 and another below 10, so 7 gives "007" and 42 gives "042".
            // Values of 100 or more are not padded, and negative values also get zeros, for
            // example -5 gives "00-5".
            if (eingabe < 100) { ergebnis += "0"; }
            if (eingabe < 10) { ergebnis += "0"; }
            ergebnis += eingabe.ToString();
            return ergebnis;
        }

        //--
        //-- int as vierstellig ausgeben (1) --> 0001
        //--
        public string Vierstellig(int eingabe)
        {
            ergebnis = "";
            // Works the same way with a threshold at 1000, so 7 gives "0007" and 123 gives "0123".
            if (eingabe < 1000) { ergebnis += "0"; }
            if (eingabe < 100) { ergebnis += "0"; }
            if (eingabe < 10) { ergebnis += "0"; }
            ergebnis += eingabe.ToString();
            return ergebnis;
        }
    }
}
