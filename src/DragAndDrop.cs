/*
 * Turns each image viewer in the client into a drop target and forwards dropped text over the
 * gateway connection. When the client creates a viewer, NewImageViewerControlEvent lays a
 * transparent button over the viewer's top-right corner and records the viewer and button in two
 * mirrored maps. Resize events rescale the button, and close events remove both map entries. A
 * drop on the button looks up its viewer, works out which 1-based tile of the current view layout
 * that viewer sits in, and sends the text, names, tile number and view id through m_pDef.send2Ls.
 * shutdown stops new viewers from being wired.
 */
using System;
using System.Linq;
using VideoOS.Platform;
using System.Collections.Generic;
using DALTEDOR.Global;

using ms = System.Drawing;
using wpf = System.Windows;

namespace DALTEDOR
{
    /// <summary>
    /// One instance serves every image viewer. It hooks the client's new-viewer event in its
    /// constructor and unhooks it in shutdown, which the finalizer also calls.
    /// </summary>
    public class DragAndDrop
    {
        /// <summary>
        /// Definition object whose send2Ls carries the built drop message; a false return from it
        /// is reported as no gateway.
        /// </summary>
        private DALTEDORDefinition m_pDef;
        /// <summary>
        /// Set only by shutdown; the resize handler checks it first.
        /// </summary>
        private bool m_bShutdown;
        private readonly List<object> _messageRegistrationObjects = new List<object>();
        /// <summary>
        /// Maps a viewer to its overlay button so that resize and close handlers can reach the
        /// button. It is kept in step with m_mButtons2ImageViewerAddOn: both get an entry for every
        /// wired viewer, and close removes both.
        /// </summary>
        private readonly Dictionary<VideoOS.Platform.Client.ImageViewerAddOn, System.Windows.Controls.Button> _imageViewerAddOnButtons =
                 new Dictionary<VideoOS.Platform.Client.ImageViewerAddOn, System.Windows.Controls.Button>();
        /// <summary>
        /// Reverse map from button to viewer, used by prButtonDrop, where the sender is the button
        /// and not the viewer.
        /// </summary>
        private readonly Dictionary<System.Windows.Controls.Button, VideoOS.Platform.Client.ImageViewerAddOn> m_mButtons2ImageViewerAddOn =
                new Dictionary<System.Windows.Controls.Button, VideoOS.Platform.Client.ImageViewerAddOn>();
        public static List<string> button_ViewList = new List<string>();
        public static List<Item> button_ViewList_item = new List<Item>();
        public static string StartDir = "";
        public static System.Collections.ArrayList button_init = new System.Collections.ArrayList();

        public int n_buttons;
        /// <summary>
        /// Subscribes at once, so the object starts wiring viewers as soon as it is created.
        /// Viewers created before that point get no button.
        /// </summary>
        public DragAndDrop(DALTEDORDefinition pDef)
        {
            m_pDef = pDef;
            ClientControl.Instance.NewImageViewerControlEvent += NewImageViewerControlEvent;
        }

        /// <summary>
        /// Subscribes to close and resize together. Only viewers that pass through here have the
        /// close handler, so every closing viewer that reaches it has entries in both maps.
        /// </summary>
        private void RegisterEvents(VideoOS.Platform.Client.ImageViewerAddOn imageViewerAddOn)
        {
            imageViewerAddOn.CloseEvent += ImageViewerAddOn_CloseEvent;
            imageViewerAddOn.UserControlSizeOrLocationChangedEvent += ImageViewerAddOn_UserControlSizeOrLocationChangedEvent;
        }

        /// <summary>
        /// Exact counterpart of RegisterEvents; it must remove the same two handlers that
        /// RegisterEvents added.
        /// </summary>
        private void UnregisterEvents(VideoOS.Platform.Client.ImageViewerAddOn imageViewerAddOn)
        {
            imageViewerAddOn.CloseEvent -= ImageViewerAddOn_CloseEvent;
            imageViewerAddOn.UserControlSizeOrLocationChangedEvent -= ImageViewerAddOn_UserControlSizeOrLocationChangedEvent;
        }

        // prepare buttons for viewitems
        private void NewImageViewerControlEvent(VideoOS.Platform.Client.ImageViewerAddOn imageViewerAddOn)
        {
            // With the feature off, the viewer gets no button, no handlers and no map entries, and
            // it stays unwired even if the flag is set later.
            if (!global.Instance.bLsEnabled) return;
            imageViewerAddOn.ShowMetadataOverlay = false;

            // The button is transparent and anchored top-right at a quarter of the painted size,
            // for example 200x150 on an 800x600 image. AllowDrop lets WPF raise Drop for
            // prButtonDrop.
            var button = new System.Windows.Controls.Button
            {
                Content = "",
                Width = imageViewerAddOn.PaintSize.Width / 4,
                Height = imageViewerAddOn.PaintSize.Height / 4,
                Background = System.Windows.Media.Brushes.Transparent,
                HorizontalAlignment = wpf.HorizontalAlignment.Right,
                VerticalAlignment = wpf.VerticalAlignment.Top,
                Margin = new wpf.Thickness(0, 1, 1, 0),
                AllowDrop = true,
                Name = "Superbutton"
            };

            button.Drop += prButtonDrop;
            // ShowAlways keeps the button present without hovering, and FollowDigitalZoom false
            // keeps it fixed in size and position when the image is zoomed.
            imageViewerAddOn.ActiveElementsOverlayAdd(new List<System.Windows.FrameworkElement> { button },
                new VideoOS.Platform.Client.ActiveElementsOverlayRenderParameters { FollowDigitalZoom = false, ShowAlways = true, ZOrder = 1 });
            RegisterEvents(imageViewerAddOn);

            // Each map is locked on itself, and the two writes happen one after the other, so both
            // directions of lookup hold the pair once this method returns.
            lock (_imageViewerAddOnButtons)
            {
                _imageViewerAddOnButtons[imageViewerAddOn] = button;
            }
            lock (m_mButtons2ImageViewerAddOn)
            {
                m_mButtons2ImageViewerAddOn[button] = imageViewerAddOn;
            }
        }

        /// <summary>
        /// Order matters: the button is looked up in _imageViewerAddOnButtons before the viewer
        /// entry is removed, because that button is the key for the reverse map.
        /// </summary>
        void ImageViewerAddOn_CloseEvent(object sender, EventArgs e)
        {
            VideoOS.Platform.Client.ImageViewerAddOn imageViewerAddOn = sender as VideoOS.Platform.Client.ImageViewerAddOn;
            if (imageViewerAddOn != null)
            {
                UnregisterEvents(imageViewerAddOn);
                lock (m_mButtons2ImageViewerAddOn)
                {
                    m_mButtons2ImageViewerAddOn.Remove(_imageViewerAddOnButtons[imageViewerAddOn]);
                }
                lock (_imageViewerAddOnButtons)
                {
                    _imageViewerAddOnButtons.Remove(imageViewerAddOn);
                }
            }
        }

        /// <summary>
        /// Keeps the button proportional to the painted image on every size or location change. The
        /// factor is 0.25, or 1 for the camera whose object id string equals
        /// global.Instance.m_sDarkCamera, so on 800x600 the button is 200x150, or 800x600 for that
        /// camera.
        /// </summary>
        void ImageViewerAddOn_UserControlSizeOrLocationChangedEvent(object sender, EventArgs e)
        {
            if (m_bShutdown)
                return;
            if (!global.Instance.bLsEnabled) return;
            VideoOS.Platform.Client.ImageViewerAddOn imageViewerAddOn = sender as VideoOS.Platform.Client.ImageViewerAddOn;
            if (imageViewerAddOn != null)
            {
                double factor = 0.25;
                // A viewer with no camera assigned keeps the quarter size.
                if (imageViewerAddOn.CameraFQID != null)
                {
                    if (imageViewerAddOn.CameraFQID.ObjectId.ToString() == global.Instance.m_sDarkCamera)
                        factor = 1;
                }

                _imageViewerAddOnButtons[imageViewerAddOn].Width = imageViewerAddOn.PaintSize.Width * factor;
                _imageViewerAddOnButtons[imageViewerAddOn].Height = imageViewerAddOn.PaintSize.Height * factor;

            }
        }

        /// <summary>
        /// Every failure in here lands in the catch and is shown in a message box. That includes
        /// null text when the drop carries no Unicode text, a button that is no longer mapped, a
        /// zero viewer size in the divisions, and a window size that does not parse.
        /// </summary>
        private void prButtonDrop(object sender, wpf.DragEventArgs e)
        {
            try
            {
                if (!global.Instance.bLsEnabled) return;
                // GetData returns null when no Unicode text is offered; the null then fails at the
                // Base64 step.
                string droppedString = (string)e.Data.GetData(wpf.DataFormats.UnicodeText);
                System.Windows.Controls.Button button = (System.Windows.Controls.Button)sender;
                VideoOS.Platform.Client.ImageViewerAddOn imageViewerAddOn;
                imageViewerAddOn = m_mButtons2ImageViewerAddOn[button];
                // 1-based tile index sent to the gateway; it stays 0 when no layout rectangle
                // matches.
                int n_tile = 0;

                int X = imageViewerAddOn.Location.X;
                int Y = imageViewerAddOn.Location.Y;
                int Width = imageViewerAddOn.Size.Width;
                int Height = imageViewerAddOn.Size.Height;
                System.Diagnostics.Trace.WriteLine("imageViewerAddOn: LocX " + X + " locY " + Y + " SizeX " + Width + " SizeY " + Height);
                int window_Height = 0;
                int window_Width = 0;
                int X_count = 0;
                int Y_count = 0;
                int n_columns = 0;
                int n_rows = 0;
                bool bXChanged = false;
                bool bYChanged = false;
                bool bEqual = false;
                int calc_width = 0;
                int calc_height = 0;
                int item_Y = 0;
                int item_X = 0;
                // Layout holds one rectangle per tile of the view, in layout coordinates and not
                // in pixels.
                int item_Count = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout.Count<System.Drawing.Rectangle>();
                int valid_Count = item_Count;
                // Rectangles with zero or negative width or height are left out of the count. The
                // later loops still scan the first item_Count entries by position.
                for (int i_layout = 0; i_layout < item_Count; i_layout++)
                {
                    if (imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout].Size.Height <= 0 || imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout].Size.Width <= 0)
                    {
                        valid_Count--;
                    }
                }
                item_Count = valid_Count;
                // n_columns ends as the tile count of the first row, n_rows as the row count. For
                // a 2x2 view with tiles at (0,0), (500,0), (0,500), (500,500): n_columns 2, n_rows
                // 2.
                for (int i_layout = 0; i_layout < item_Count; i_layout++)
                {
                    bEqual = false;
                    if (X_count > imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout].X && !bXChanged && n_columns > 0)
                    {
                        bXChanged = true;
                    }
                    if (X_count <= imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout].X && !bXChanged)
                    {
                        bEqual = true;
                        X_count = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout].X; //start new row
                        n_columns++;
                    }//count columns per row

                    if (Y_count >= imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout].Y && !bYChanged && n_rows > 0 && !bEqual)
                    {
                        bYChanged = true;
                        n_rows++;
                    }
                    if (Y_count < imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout].Y && !bEqual)
                    {
                        Y_count = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout].Y;
                        n_rows++;
                    }

                }
                // Stays true only when every neighbouring pair among the scanned rectangles has
                // equal width and height. With zero or one rectangle the loop does not run and it
                // stays true.
                bool b_squarMatrix = true;
                for (int i_layout = 0; i_layout < item_Count - 1; i_layout++)
                {
                    if (imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout].Height != imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout + 1].Height)
                    {
                        b_squarMatrix = false;
                    }
                    if (imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout].Width != imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout + 1].Width)
                    {
                        b_squarMatrix = false;
                    }
                }

                if (b_squarMatrix == true)
                {
                    // Estimates the grid's pixel size by assuming every tile is as large as this
                    // viewer; with two 790 px columns, calc_width is 1580.
                    calc_width = imageViewerAddOn.Size.Width * n_columns;
                    calc_height = imageViewerAddOn.Size.Height * n_rows;

                    // The window's own pixel size comes from its string properties. Int16.Parse
                    // throws on text that is not a number or on values above 32767. A missing key
                    // leaves the size at 0.
                    foreach (System.Collections.Generic.KeyValuePair<string, string> property in imageViewerAddOn.WindowInformation.Window.Properties)
                    {
                        if (property.Key == "Size.Width")
                            window_Width = Int16.Parse(property.Value);
                        if (property.Key == "Size.Height")
                            window_Height = Int16.Parse(property.Value);
                    }

                    // item_Y is the leftover window height after tiles and 2 px per row, item_X
                    // the leftover width after 3 px per column; e.g. width 1600 with two 790 px
                    // tiles gives 1600 - 1580 - 6 = 14.
                    item_Y = window_Height - calc_height - n_rows * 2;
                    item_X = window_Width - calc_width - n_columns * 3;

                    // mouse_X and mouse_Y estimate the viewer's position in window pixels: its
                    // location minus the leftover margin, plus half the paint offset and a
                    // fraction of the viewer size.
                    int mouse_X = imageViewerAddOn.Location.X - item_X + (imageViewerAddOn.PaintLocation.X / 2 + imageViewerAddOn.Size.Width / 16); //somehow paintlocation is missing a small amount of imageContent...
                    int mouse_Y = imageViewerAddOn.Location.Y - item_Y + (imageViewerAddOn.PaintLocation.Y / 2 + imageViewerAddOn.Size.Height / 18);
                    int icol1 = 0;
                    int irow1 = 0;
                    // Saved so that each new row starts again from the same horizontal estimate.
                    int rowStartMouse_X = mouse_X;
                    for (int i_layout = 0; i_layout < item_Count; i_layout++)
                    {
                        // The column gap is added before icol1 grows, so over a row the added
                        // amounts are 0, 3, 6 and so on, for a total offset of 0, 3, 9. When icol1
                        // has reached n_columns, the next step resets mouse_X and adds 2 * irow1
                        // px to mouse_Y.
                        mouse_X += icol1 * 3;
                        if (icol1 < n_columns)
                        {
                            icol1++; //next column
                        }

                        else
                        {
                            icol1 = 0; //new row
                            mouse_X = rowStartMouse_X;
                            irow1++;
                            mouse_Y += 2 * irow1; // add border height
                        }
                        int tile_left = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout].X;
                        int tile_right = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout].X + imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout].Width;
                        int tile_top = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout].Y;
                        int tile_bottom = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout].Y + imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout].Height;
                        // Converts the pixel estimate to layout units using this tile's layout
                        // size against the viewer's pixel size. Multiplying before the integer
                        // division keeps precision: mouse_X 1000, tile width 500, viewer width 800
                        // gives 625.
                        int new_x = mouse_X * imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout].Width / imageViewerAddOn.Size.Width;
                        int new_y = mouse_Y * imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout].Height / imageViewerAddOn.Size.Height;
                        // Bounds are inclusive on both sides, so a point on a shared edge matches
                        // the earlier tile. The first match wins and is stored 1-based.
                        if (new_x >= tile_left && new_x <= tile_right && new_y >= tile_top && new_y <= tile_bottom)
                        {
                            n_tile = i_layout + 1;
                            break;
                        }
                    }
                }
                else
                {
                    // For tiles of mixed sizes, this loop scans every rectangle, including
                    // zero-sized ones, and scales the raw viewer location with no margin or gap
                    // correction.
                    for (int i_layout = 0; i_layout < imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout.Count<System.Drawing.Rectangle>(); i_layout++)
                    {
                        int tile_left = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout].X;
                        int tile_right = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout].X + imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout].Width;
                        int tile_top = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout].Y;
                        int tile_bottom = imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout].Y + imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout].Height;
                        int new_x = imageViewerAddOn.Location.X * imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout].Width / imageViewerAddOn.Size.Width;
                        int new_y = imageViewerAddOn.Location.Y * imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Layout[i_layout].Height / imageViewerAddOn.Size.Height;
                        if (new_x >= tile_left && new_x <= tile_right && new_y >= tile_top && new_y <= tile_bottom)
                        {
                            n_tile = i_layout + 1;
                            break;
                        }
                    }
                }
                System.Diagnostics.Trace.WriteLine("Dropping: " + droppedString + "-> View:" + imageViewerAddOn.WindowInformation.ViewAndLayoutItem.FQID.ObjectId.ToString() + " Kachel:" + n_tile);

                // Base64 output contains no '^', so the dropped text cannot break the
                // '^'-separated fields of the message.
                string b64EncodedDroppedString = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(droppedString));

                // Message fields in order: "?MAP", the encoded text, "Window(View)", the tile
                // number and the view object id, for example "?MAP^<b64>^Main(Grid)^3^<id>".
                if (!m_pDef.send2Ls("?MAP^" + b64EncodedDroppedString + "^" + imageViewerAddOn.WindowInformation.Window.Name + "(" + imageViewerAddOn.WindowInformation.ViewAndLayoutItem.Name + ")^" + n_tile + "^" + imageViewerAddOn.WindowInformation.ViewAndLayoutItem.FQID.ObjectId.ToString()))
                {
                    System.Windows.MessageBox.Show("No Gateway available");
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error in ButtonDrop   " + ex.ToString());
            }
        }
        /// <summary>
        /// Runs shutdown when the object is collected, so the global current-camera fields are also
        /// cleared on that path.
        /// </summary>
        ~DragAndDrop()
        {
            shutdown();
        }
        /// <summary>
        /// Clears the global current-camera name and object, so other readers of global.Instance
        /// see no camera selected.
        /// </summary>
        public void shutdown()
        {
            global.Instance.m_sCurrentCamera = "";
            global.Instance.m_pCurrentCamera = null;
            // Makes later resize events no-ops; drops and close events still run. New image
            // viewers get no button.
            m_bShutdown = true;
            // Existing viewers keep their buttons and handlers; only viewers created from now on
            // are left alone.
            ClientControl.Instance.NewImageViewerControlEvent -= NewImageViewerControlEvent;
        }
    }
}
