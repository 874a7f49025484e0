// Stand-in for DevComponents' ribbon buttons (DevComponents.WpfRibbon, not served): ButtonEx and
// ButtonDropDown are menu items, so they show their header and image, check and click as menu items
// do, and a drop-down opens its items in a popup. Role, image position, expand position and popup
// type are held as set. Used by 004 017 025 059 073 077 080 081 084 087 092 094 095 097 098 100
// 101 113 118 120 121.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DevComponents.WpfRibbon
{
    public enum eButtonRole
    {
        Button,
        Regular,
        Checkable,
        Radio,
        RadioButton,
        List,
        Gallery,
        Menu,
        MenuItem,
        Popup,
        SplitDropDown,
        SubItem,
        SubItemsHost,
        TopLevelItem,
    }

    public enum eButtonImagePosition
    {
        Left,
        Top,
    }

    public enum eExpandPosition
    {
        Right,
        Bottom,
    }

    public enum eDropDownType
    {
        Standard,
        Popup,
        MenuItem,
    }

    public class ButtonEx : MenuItem
    {
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(
            nameof(Image), typeof(object), typeof(ButtonEx), new PropertyMetadata(null, (d, e) => ((ButtonEx)d).Icon = e.NewValue));

        private readonly Popup _unattachedPopup = new Popup();

        public ButtonEx()
        {
            // The colours come from the ribbon's resource keys, so a button's own resources can
            // override them (094's ButtonFormatter).
            SetResourceReference(BackgroundProperty, new ComponentResourceKey(typeof(Ribbon), RibbonColors.ButtonWithBackgroundBackground));
            SetResourceReference(BorderBrushProperty, new ComponentResourceKey(typeof(Ribbon), RibbonColors.ButtonWithBackgroundBorder));
        }

        /// <summary>The picture shown beside the header (an Image element).</summary>
        public object Image
        {
            get => GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        public new eButtonRole Role { get; set; }

        public eButtonImagePosition ImagePosition { get; set; }

        public bool InlineExpand { get; set; }

        public eExpandPosition ExpandPosition { get; set; }

        public eDropDownType PopupType { get; set; }

        /// <summary>The popup that shows the items; closing it closes the drop-down.</summary>
        public Popup Popup
        {
            get
            {
                ApplyTemplate();
                return GetTemplateChild("PART_Popup") as Popup ?? _unattachedPopup;
            }
        }

        /// <summary>Whether the popup with the items is open.</summary>
        public bool IsPopupOpen => IsSubmenuOpen;

        /// <summary>Raised when the popup with the items opens.</summary>
        public event RoutedEventHandler PopupOpened;

        protected override void OnSubmenuOpened(RoutedEventArgs e)
        {
            base.OnSubmenuOpened(e);
            PopupOpened?.Invoke(this, e);
        }
    }

    public class ButtonDropDown : ButtonEx
    {
    }
}
