/*
 * Builds a ribbon bar for choosing a beam display's color palette, palette scale and color bar
 * mode, and keeps its headers in step with the display. The trunk-taking constructor fills a
 * name-to-colors table from inline RGB tables and two embedded images, then makes one drop-down
 * button per entry whose Tag holds that color array. A click writes the array to the display, and
 * palette-change callbacks compare the display's palette with each Tag to choose the header text.
 * Two manual-reset events are set by the palette and display-mode handlers, and InitializeDone
 * blocks on them so callers can wait until both headers have been filled once.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;
using Fenreria.BeamDisplay.UI.Properties;
using Fenreria.Controls;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Interfaces.Privilege;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.Events;
using DevComponents.WpfRibbon;
using IInitialized = Fenreria.Interfaces.IInitialized;
using IVisibilityPersistence = Fenreria.Interfaces.IVisibilityPersistence;
using Image = System.Windows.Controls.Image;

namespace Fenreria.BeamDisplay.UI
{
    /// <summary>
    /// Interaction logic for ColorRibbonBar.xaml
    /// </summary>
    public partial class ColorRibbonBar : IVisibilityPersistence, IInitialized
    {
        #region Fields

        private readonly PaletteScaleDialog _paletteScaleDialog;
        /// <summary>
        /// Keyed by the localized palette name; each value is the exact array placed in a button's
        /// Tag and later compared against the display's current palette.
        /// </summary>
        private readonly Dictionary<string, Color[]> _palettes = new Dictionary<string, Color[]>();
        private readonly IBeamDisplay2D _beamDisplay2D;
        private readonly BeamDisplay2DChangeRouter _beamDisplayChangeRouter = new BeamDisplay2DChangeRouter();

        private readonly ColorDisplayChangeRouter _colorDisplayChangeRouter;
        /// <summary>
        /// Set once the palette handler has run on the main thread; as a manual-reset event it
        /// stays set, so later waits return at once.
        /// </summary>
        private readonly ManualResetEvent _colorChangeEvent = new ManualResetEvent(false);
        /// <summary>
        /// Set at the end of the display-mode handler, which the constructor calls directly, so it
        /// is signaled before construction ends.
        /// </summary>
        private readonly ManualResetEvent _displayChangeEvent = new ManualResetEvent(false);
        #endregion

        #region Constructors

        /// <summary>
        /// Builds only the XAML-defined controls; no palettes, buttons, routers or privilege checks
        /// are set up and all readonly service fields stay null.
        /// </summary>
        public ColorRibbonBar()
        {
            // Runs before InitializeComponent so that resource strings read from then on, such as
            // palette names and headers, come in the globalization culture.
            SetCulture();

            InitializeComponent();
        }

        public ColorRibbonBar(ICoreLogicTrunk beamDisplayTrunk)
        {
            SetCulture();

            InitializeComponent();

            _paletteScaleDialog = new PaletteScaleDialog(beamDisplayTrunk);

            _beamDisplay2D = beamDisplayTrunk.GetInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_2D.ToString()) as IBeamDisplay2D;
            // Subscribed before the router is registered and before EventRefresh below, so any
            // palette change it reports reaches the header update.
            _beamDisplayChangeRouter.PaletteChange += _beamDisplayChangeRouter_PaletteChange;
            _beamDisplay2D?.AddCallback(_beamDisplayChangeRouter);

            // Must run before MakeButtons, which creates one button per dictionary entry present
            // at that moment.
            InitializePalettes();

            // Replaces whatever the XAML put in the scale drop-down with the single dialog
            // instance.
            _paletteScaleButton.Items.Clear();
            _paletteScaleButton.Items.Add(_paletteScaleDialog);

            MakeButtons();

            // Reuses a router the trunk already exposes; only a newly created one gets this bar's
            // DisplayChange handler attached.
            _colorDisplayChangeRouter = beamDisplayTrunk.GetInterfaceX(BeamDisplayUIInterfaces.COLOR_DISPLAY.ToString()) as ColorDisplayChangeRouter;
            if (_colorDisplayChangeRouter == null)
            {
                _colorDisplayChangeRouter = new ColorDisplayChangeRouter(beamDisplayTrunk);
                _colorDisplayChangeRouter.DisplayChange += _colorDisplayChangeRouter_DisplayChange;
            }

            // Without a privilege service the three buttons keep the visibility set in XAML; with
            // one, each is shown or collapsed by its own privilege.
            if (beamDisplayTrunk.GetInterfaceX(PrivilegeInterfaces.IPRIVILEGE.ToString()) is IPrivilege privilege)
            {
                _colorButton.Visibility = privilege.GetEnabled(BeamDisplayColorBarPrivileges.COLORPALETTE_PRIVILEGE.ToString()) ? Visibility.Visible : Visibility.Collapsed;
                _paletteScaleButton.Visibility = privilege.GetEnabled(BeamDisplayColorBarPrivileges.ZSCALE_PRIVILEGE.ToString()) ? Visibility.Visible : Visibility.Collapsed;
                _colorBarButton.Visibility = privilege.GetEnabled(BeamDisplayColorBarPrivileges.COLORBAR_PRIVILEGE.ToString()) ? Visibility.Visible : Visibility.Collapsed;

            }
            _beamDisplay2D?.EventRefresh(_beamDisplayChangeRouter);
            // Called directly, not through an event, so the color bar header and the display event
            // are set even when no change is ever raised.
            _colorDisplayChangeRouter_DisplayChange(this);
        }

        #endregion

        #region Methods

        #region IInitialized

        /// <summary>
        /// Waits up to 10 seconds on each event, so at most about 20 seconds; it returns after a
        /// timeout as well and does not report which case occurred.
        /// </summary>
        public void InitializeDone()
        {
            _colorChangeEvent.WaitOne(10000);
            _displayChangeEvent.WaitOne(10000);
        }

        #endregion

        #region IVisibilityPersistence

        /// <summary>
        /// Returns the ribbon bar privilege name as the key under which this bar's visibility is
        /// stored.
        /// </summary>
        public string VisibilityPersistenceString => BeamDisplayPrivileges.COLORBAR_RIBBONBAR_PRIVILEGE.ToString();
        #endregion

        /// <summary>
        /// Each inline table lists one R, G, B row per palette entry, in the order the entries will
        /// appear. Row counts differ between tables, so palettes have different lengths.
        /// </summary>
        private void InitializePalettes()
        {
            #region Rainbow Map
            int[,] rainbow = { { 64, 64, 64 }, { 40, 0, 60 }, { 50, 0, 70 }, { 60, 0, 80 }, { 70, 0, 85 },
                { 80,0, 90 }, { 95,0,100 }, { 105,0,110 }, { 115,0,115 }, { 125,0,115 }, { 140,0,115 },
                { 155,0,115 }, { 170, 0,115 }, { 185,0,115 }, { 200,0,125},  { 210,0,135}, { 220,0,150}, { 220,0,180}, { 205,0,200},
                { 205,0,230},  { 190,0,255}, { 170,0,255}, { 150,0,255}, { 130,0,255}, { 110,0,255}, { 80,0,255}, { 40,0,255},
                { 0,0,255}, {0,0,245}, {0,0,235}, {0,0,225}, {0,0,215}, {0,0,205}, { 0,35,205}, {0,50, 205}, {0,65, 205}, {0,80, 205},
                { 0,95,205}, { 0,105,210},  { 0,115,220}, { 0,125,225}, {0,125,235}, { 0,135,240}, {0,145,250}, { 0,155,255}, {0,170,255},
                { 0, 185,255}, { 0,195,255}, { 0,210,255}, { 0,230,255}, { 0,245,255}, { 0,255,235}, { 0,255, 220},
                { 0,255, 180}, {0,255,140}, {0, 255,80}, { 0,255,0}, {0, 240, 0}, 
                {0,235,0}, {0, 230, 0}, {0,225,0}, {0,220,0}, {0, 215,0}, {0, 210, 0}, {0,205,0}, {0,200,0}, { 0,195,0}, {0,190,0}, 
                { 30,195,0}, {35,200,0}, {40, 205,0}, {50,210,0}, {70,215,0}, {90,220,0}, { 118, 225,0}, { 137,230,0}, {156,234,0}, {174,238,0}, 
                { 191,241,0}, {207,245,0}, {221,248,0}, {233,250,0}, {242,252,0}, {249,254,0}, {254,255,0}, {255,255,0}, {255,254,0}, {255,252,0},
                { 255,249,0}, { 255,244,0}, { 255, 238,0}, { 255,231,0}, {255,223,0}, { 255,215,0}, {255,206,0},
                { 255,196,0}, {255,187,0}, {255,177,0}, { 255,168,0}, { 255,160,0}, { 255,152,0}, {255,145,0},
                 {255,139,0}, {255, 134,0}, {255,131,0}, {255,129, 0}, {255,128, 0}, {255,127,0}, {255,125,0}, { 255,122,0}, { 255,117,0}, { 255,111,0},
                { 255,104,0}, { 255,96,0}, {255,87,0}, { 255, 78,0}, {255,69, 0}, { 255,59,0}, { 255,50,0}, {255, 41,0}, { 255, 32,0}, {255,24,0},
                { 255,17,0}, {255,11,0}, { 255,6,0} , {255,3,0}, {255,1,0}, {255,0,0}, {255,0,1}, { 255, 255,255}
                };

            string palette_name = Fenreria.BeamDisplay.UI.Properties.Resources.colorPaletteOSIRainbow;
            // AddPalette uses Dictionary.Add, so two palettes whose localized names are equal
            // would throw ArgumentException here.
            AddPalette(palette_name, rainbow);
            #endregion

            #region Greyscale 64
            int[,] greyscale64 = { { 59, 74, 92 },
                {0,0,0},  {4,4,4},  {8,8,8}, {12,12,12}, {16,16,16}, {20,20,20}, {24,24,24}, {28,28,28}, {32, 32, 32},
                {36,36,36}, { 40,40,40}, {44, 44, 44}, { 48,48,48}, {52, 52, 52}, {56, 56, 56}, {60, 60, 60}, {64, 64,64}, {68,68,68}, {72,72,72},
                {76, 76,76}, {80,80,80}, {84,84,84}, {88,88,88}, {92,92,92}, {96,96,96}, {100,100,100}, {104,104,104}, {108, 108, 108}, {112, 112, 112},
                {116,116,116}, {120, 120, 120}, {124,124,124}, {128,128,128}, {132,132,132}, {136,136,136}, {140,140,140}, {144,144,144}, {148,148,148}, {152,152,152},
                {156,156,156}, {160,160,160}, {164,164,164}, {168,168,168}, {172,172,172},  {176,176,176}, {180,180,180}, {184,184,184}, {188,188,188}, {192,192,192},
                {196,196,196}, {200,200,200}, {204, 204,204}, {208,208,208}, {212,212,212}, {216,216,216}, {220,220,220}, {224,224,224}, {228, 228,228}, {232,232,232},
                {236,236,236}, {240,240,240}, {244, 244,244}, {248,248,248}, {252,252,252}, {255,0,0}};
            AddPalette(Fenreria.BeamDisplay.UI.Properties.Resources.colorPaletteGreyScale64, greyscale64);
            #endregion

            #region Greyscale 8
            int[,] greyscale8 = { { 32, 32, 32 }, { 64, 64, 64 }, { 96, 96, 96 }, { 128, 128, 128 }, { 160, 160, 160 }, { 192, 192, 192 }, { 224, 224, 224 }, { 255, 255, 255 } };
            AddPalette(Fenreria.BeamDisplay.UI.Properties.Resources.colorPaletteGreyScale8, greyscale8);
            #endregion

            #region Greenscale 128
            int[,] greenscale128 = { { 112, 112,112}, {0,0,0}, {0,2,0}, {0,4,0}, {0,6,0}, {0,8,0}, {0,10,0}, {0,12,0}, {0,14,0}, {0,16,0}, {0,18,0}, {0,20,0}, {0,22,0},
                {0,24,0}, {0,26,0}, {0,28,0}, {0,30,0}, {0,32,0}, {0,34,0},
                {0,36,0}, {0,38,0}, {0,40,0}, {0,42,0}, {0,44,0}, {0,46,0}, {0,48,0}, {0,50,0}, {0,52,0}, {0,54,0}, {0,56,0}, {0,58,0},
                {0,60,0}, {0,62,0}, {0,64,0}, {0,66,0}, {0,68,0}, {0,70,0}, {0,72,0}, {0,74,0}, {0,76,0}, {0,78,0}, {0,80,0}, {0,82,0},
                {0,84,0}, {0,86,0}, {0,88,0}, {0,90,0}, {0,92,0}, {0,94,0}, {0,96,0}, {0,98,0}, {0,100,0}, {0,102,0}, {0,104,0}, {0,106,0},
                {0,108,0}, {0,110,0}, {0,112,0}, {0,114,0}, {0,116,0}, {0,118,0}, {0,120,0}, {0,122,0}, {0,124,0}, {0,126,0}, {0,128,0}, {0,130,0},
                {0,132,0}, {0,134,0}, {0,136,0}, {0,138,0}, {0,140,0}, {0,142,0}, {0,144,0}, {0,146,0}, {0,148,0},
                {0,148,0}, {0,152,0}, {0,154,0}, {0,156,0}, {0,158,0}, {0,160,0}, {0,162,0}, {0,164,0}, {0,166,0}, {0,168,0},
                {0,170,0}, {0,172,0}, {0,174,0}, {0,176,0}, {0,178,0}, {0,180,0}, {0,182,0}, {0,184,0}, {0,186,0}, {0,188,0},
                {0,190,0}, {0,192,0}, {0,194,0}, {0,196,0}, {0,198,0}, {0,200,0}, {0,202,0}, {0,204,0}, {0,206,0}, {0,208,0},
                {0,210,0}, {0,212,0}, {0,214,0}, {0,216,0}, {0,218,0}, {0,220,0}, {0,222,0}, {0,224,0}, {0,226,0}, {0,228,0},
                {0,230,0}, {0,232,0}, {0,234,0}, {0,236,0}, {0,238,0}, {0,240,0}, {0,242,0}, {0,244,0}, {0,246,0}, {0,248,0}, {0,250,0},
                {0,252,0}, {0,254,0}, {255,255,0} };
            AddPalette(Fenreria.BeamDisplay.UI.Properties.Resources.colorPaletteGreenScale128, greenscale128);
            #endregion

            #region Fire Palette
            // A pack URI loads the image compiled into this assembly; its pixels become a palette
            // through AddBitmapToPalette.
            string resource_uri = "pack://application:,,,/Fenreria.BeamDisplay.UI;component/Resources/Images/fire.bmp";
            Uri image_uri = new Uri(resource_uri, UriKind.RelativeOrAbsolute);
            BitmapSource source = new BitmapImage(image_uri);

            palette_name = Fenreria.BeamDisplay.UI.Properties.Resources.colorPaletteFire;
            AddBitmapToPalette(palette_name, source);
            #endregion

            #region Ice Palette
            resource_uri = "pack://application:,,,/Fenreria.BeamDisplay.UI;component/Resources/Images/ice.bmp";
            image_uri = new Uri(resource_uri, UriKind.RelativeOrAbsolute);
            source = new BitmapImage(image_uri);

            palette_name = Fenreria.BeamDisplay.UI.Properties.Resources.colorPaletteIce;
            AddBitmapToPalette(palette_name, source);
            #endregion
        }

        /// <summary>
        /// Turns each row of an N×3 table into an opaque Color, keeping row order. Values are cast
        /// to byte, so anything outside 0–255 wraps, for example 256 becomes 0. A row with fewer
        /// than three columns is impossible in a rectangular array, and an empty table gives an
        /// empty palette.
        /// </summary>
        private void AddPalette(string name, int[,] pal)
        {
            int len = pal.GetLength(0);

            Color[] colorPal = new Color[len];

            for (int i = 0; i < len; i++)
            {
                Color c = new Color
                {
                    A = 255,
                    R = (byte)pal[i, 0],
                    G = (byte)pal[i, 1],
                    B = (byte)pal[i, 2]
                };
                colorPal[i] = c;
            }
            _palettes.Add(name, colorPal);
        }

        /// <summary>
        /// For each palette, creates a drop-down button showing a 128×16 horizontal preview of its
        /// colors. The palette array goes in Tag, where both the click handler and the
        /// palette-change handler read it back.
        /// </summary>
        private void MakeButtons()
        {
            foreach (KeyValuePair<string, Color[]> entry in _palettes)
            {
                ButtonDropDown but = new ButtonDropDown
                {
                    Header = entry.Key,
                    ImagePosition = eButtonImagePosition.Left
                };
                Image image = new Image
                {
                    Height = 16,
                    Width = 128,
                    Stretch = Stretch.Fill,
                    Source = PaletteHelper.GetPaletteImage(entry.Value, PaletteLayout.Horizontal, true)
                };
                but.Image = image;
                but.Tag = entry.Value;
                _colorButton.Items.Add(but);
                but.Click += b_Click;
            }
        }

        /// <summary>
        /// The Tag cast yields null when the sender is not a button or its Tag is not a Color
        /// array, and that null is then assigned to the display's palette.
        /// </summary>
        private void b_Click(object sender, RoutedEventArgs e)
        {
            Color[] col = (sender as ButtonDropDown)?.Tag as Color[];

            _beamDisplay2D.Palette = col;
        }
       
        /// <summary>
        /// Redraws the current-palette preview from whatever palette the display holds now; the
        /// image is built asynchronously, and the method is async void, so exceptions are not
        /// returned to the caller.
        /// </summary>
        private async void colorButton_Click(object sender, RoutedEventArgs e)
        {
            Image image = currentPaletteImage;
            System.Windows.Media.DrawingImage i = await PaletteHelper.GetPaletteImageAsync(_beamDisplay2D.Palette, PaletteLayout.Horizontal, true);
            image.Source = i;
        }

        /// <summary>
        /// Reads the bitmap's raw bytes in groups of four: the first byte of each group becomes
        /// blue, the second green and the third red. The fourth byte is ignored, and alpha is
        /// forced to 255 before moving on to the next entry.
        /// </summary>
        private void AddBitmapToPalette(string title, BitmapSource source)
        {
            byte[] pixels = new byte[source.PixelWidth * 4];

            source.CopyPixels(pixels, source.PixelWidth * 4, 0);

            // ind is 1-based, so ind % 4 runs 1, 2, 3, 0 over each group of four bytes. For
            // example, bytes 10, 20, 30, 99 give B=10, G=20, R=30, A=255, and then i advances.
            int ind = 1;
            int i = 0;

            Color[] pal = new Color[source.PixelWidth * source.PixelHeight];

            foreach (byte pix in pixels)
            {
                if (ind % 4 == 1)
                {
                    pal[i].B = pix;
                }
                else if (ind % 4 == 2)
                {
                    pal[i].G = pix;
                }
                else if (ind % 4 == 3)
                {
                    pal[i].R = pix;
                }
                else
                {
                    pal[i].A = 255;
                    i++;
                }

                ind++;
            }

            _palettes.Add(title, pal);
        }

        private void SetCulture()
        {
            // Assigns the resource culture globally, so it also affects every other user of these
            // resources.
            Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
        }

        /// <summary>
        /// The work runs inside OnMain.Invoke, which also sets the color event, so InitializeDone
        /// returns only after this body has run once or the timeout passes.
        /// </summary>
        private void _beamDisplayChangeRouter_PaletteChange(object sender)
        {
            EvsaLix.Extensions.UserInterfaceTask.OnMain.Invoke(() =>
            {
                // The zoom label is 100 divided by the scale span, rounded to two decimals. For
                // example, max 80 and min 30 gives 100/50 = 2, shown as " 2x".
                string allText = $" {Math.Round(100.0 / (_beamDisplay2D.MaxPaletteScale - _beamDisplay2D.MinPaletteScale), 2)}x";
                _paletteScaleButton.Header = Properties.Resources.zScale + allText;

                Color[] pal = _beamDisplay2D.Palette;
                // A button matches only if its Tag has the same length as the current palette and
                // every color is close to the current one. The header then takes that button's
                // name; when no button matches, the previous header stays.
                foreach (var item in _colorButton.Items)
                {
                    if (!(item is ButtonDropDown ribbonButton))
                        continue;

                    Color[] col = ribbonButton.Tag as Color[];
                    if (col == null)
                        continue;
                    int count = col.Length;

                    // Palettes of a different length can never match, which also keeps the index
                    // loop below within both arrays.
                    if (count != pal.Length)
                        continue;

                    bool found = true;
                    for (int i = 0; i < count; i++)
                    {
                        if (!Color.AreClose(pal[i], col[i]))
                        {
                            found = false;
                        }
                    }

                    if (found)
                    {
                        _colorButton.Header = ribbonButton.Header;
                    }
                }
                _colorChangeEvent.Set();
            });
        }

        /// <summary>
        /// Maps the router's display setting to a localized header. Any other setting leaves the
        /// header unchanged, but the help bookmark is still set and the event signaled.
        /// </summary>
        private void _colorDisplayChangeRouter_DisplayChange(object sender)
        {
            if (_colorDisplayChangeRouter.DisplaySetting == ColorDisplayOptions.NONE)
            {
                _colorBarButton.Header = Properties.Resources.colorBarButtonHeaderNone;
            }
            else if (_colorDisplayChangeRouter.DisplaySetting == ColorDisplayOptions.COLOR_BAR)
            {
                _colorBarButton.Header = Properties.Resources.colorBarButtonHeaderColorBar;
            }
            else if (_colorDisplayChangeRouter.DisplaySetting == ColorDisplayOptions.COLOR_LEVELS)
            {
                _colorBarButton.Header = Properties.Resources.colorBarButtonHeaderColorLevels;
            }
            _colorBarButton.SetValue(AttachedProperties.WhatsThisBookmark, "BeamDisplayColorBar");
            _displayChangeEvent.Set();
        }

        private void paletteScaleButton_PopupOpened(object sender, RoutedEventArgs e)
        {
            // Refreshes the dialog from the current palette each time the popup opens, so it never
            // shows stale values.
            _paletteScaleDialog.SetPalette();
        }



        /// <summary>
        /// The chosen mode is found by comparing the item's header text with the localized resource
        /// strings, so XAML item headers must equal those strings exactly; an unmatched header
        /// changes nothing.
        /// </summary>
        private void colorDisplayButton_Click(object sender, RoutedEventArgs e)
        {
            ButtonDropDown dd = sender as ButtonDropDown;
            if (dd == null)
                return;

            if (dd.Header.ToString() == Properties.Resources.colorBarButtonHeaderNone)
            {
                _colorDisplayChangeRouter.DisplaySetting = ColorDisplayOptions.NONE;
            }
            else if (dd.Header.ToString() == Properties.Resources.colorBarButtonHeaderColorBar)
            {
                _colorDisplayChangeRouter.DisplaySetting = ColorDisplayOptions.COLOR_BAR;
            }
            if (dd.Header.ToString() == Properties.Resources.colorBarButtonHeaderColorLevels)
            {
                _colorDisplayChangeRouter.DisplaySetting = ColorDisplayOptions.COLOR_LEVELS;
            }
        }

        /// <summary>
        /// Checks the one item whose header matches the current display setting and unchecks all
        /// others. The foreach casts every item to ButtonDropDown, so any other item type in this
        /// drop-down would throw InvalidCastException.
        /// </summary>
        private void _colorBarButton_PopupOpened(object sender, RoutedEventArgs e)
        {
            foreach (ButtonDropDown dd in _colorBarButton.Items)
            {
                if ((_colorDisplayChangeRouter.DisplaySetting == ColorDisplayOptions.NONE && dd.Header.ToString() == Properties.Resources.colorBarButtonHeaderNone) ||
                    (_colorDisplayChangeRouter.DisplaySetting == ColorDisplayOptions.COLOR_BAR && dd.Header.ToString() == Properties.Resources.colorBarButtonHeaderColorBar) ||
                    (_colorDisplayChangeRouter.DisplaySetting == ColorDisplayOptions.COLOR_LEVELS && dd.Header.ToString() == Properties.Resources.colorBarButtonHeaderColorLevels))
                {
                    dd.IsChecked = true;
                    continue;
                }
                else
                    dd.IsChecked = false;
            }
        }


        #endregion
    }
}
