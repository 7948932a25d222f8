/*
 * Provides a modal color picker dialog whose XAML binds to its own properties, because the
 * constructor sets DataContext to the window itself. The red, green and blue slider properties,
 * their text mirrors, the preview brush and SelectColor all update each other. The isChangeColor
 * flag stops a slider change from rebuilding the color while SelectColor is pushing its own
 * channels out to the sliders. Clicking a preset swatch loads that swatch's background color.
 * Pressing OK fills SelectColorString with a Colors property name when one matches the color, or
 * with its hex string otherwise, and then closes the dialog with a true result.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace TagTagMemo
{
    /// <summary>
    /// WindowSelectColor.xaml の相互作用ロジック
    /// </summary>
    public partial class WindowSelectColor : Window, INotifyPropertyChanged
    {


        /// <summary>
        /// Any slider change resets this to an empty string. getKnownColorName sets it again when
        /// OK is pressed.
        /// </summary>
        public string SelectColorString { get; private set; }

        /// <summary>
        /// True only while the SelectColor setter runs. The slider setters check it so that they do
        /// not call back into SelectColor and loop forever.
        /// </summary>
        bool isChangeColor = false;
        Color selectColor;
        /// <summary>
        /// Pushes the color out to the brush, the three sliders and their strings. The flag is
        /// raised around these assignments so that each slider setter only stores and notifies its
        /// value.
        /// </summary>
        public Color SelectColor
        {
            get { return selectColor; }
            set
            {
                selectColor = value;
                isChangeColor = true;
                SelectBrush = new SolidColorBrush(value);
                ColorRSlider = value.R;
                ColorRString = value.R.ToString();
                ColorGSlider = value.G;
                ColorGString = value.G.ToString();
                ColorBSlider = value.B;
                ColorBString = value.B.ToString();
                isChangeColor = false;
            }
        }

        Brush selectBrush;
        public Brush SelectBrush
        {
            get { return selectBrush; }
            set
            {
                selectBrush = value;
                this.RaisePropertyChanged("SelectBrush");
            }
        }

        string colorRString;
        public string ColorRString
        {
            get { return colorRString; }
            set
            {
                colorRString = value;
                this.RaisePropertyChanged("ColorRString");
            }
        }

        /// <summary>
        /// A change made through the UI clears the name and rebuilds SelectColor from all three
        /// channels. That call re-enters this setter with the flag set, and the brush is then
        /// assigned again. The (byte) cast keeps only the low 8 bits, so a value of 300 would
        /// become 44.
        /// </summary>
        int colorRSlider;
        public int ColorRSlider
        {
            get { return colorRSlider; }
            set
            {
                SelectColorString = "";
                colorRSlider = value;
                this.RaisePropertyChanged("ColorRSlider");
                ColorRString = value.ToString();
                if (isChangeColor == false)
                {
                    SelectColor = Color.FromRgb((byte)ColorRSlider,(byte)ColorGSlider, (byte)ColorBSlider);
                    SelectBrush = new SolidColorBrush(SelectColor);
                }
            }
        }
        string colorGString;
        public string ColorGString
        {
            get { return colorGString; }
            set
            {
                colorGString = value;
                this.RaisePropertyChanged("ColorGString");
            }
        }
        /// <summary>
        /// Same flow as ColorRSlider, applied to the green channel.
        /// </summary>
        int colorGSlider;
        public int ColorGSlider
        {
            get { return colorGSlider; }
            set
            {
                SelectColorString = "";
                colorGSlider = value;
                this.RaisePropertyChanged("ColorGSlider");
                ColorGString = value.ToString();
                if (isChangeColor == false)
                {
                    SelectColor = Color.FromRgb((byte)ColorRSlider, (byte)ColorGSlider, (byte)ColorBSlider);
                    SelectBrush = new SolidColorBrush(SelectColor);
                }
            }
        }
        string colorBString;
        public string ColorBString
        {
            get { return colorBString; }
            set
            {
                colorBString = value;
                this.RaisePropertyChanged("ColorBString");
            }
        }
        /// <summary>
        /// Same flow as ColorRSlider, applied to the blue channel.
        /// </summary>
        int colorBSlider;
        public int ColorBSlider
        {
            get { return colorBSlider; }
            set
            {
                SelectColorString = "";
                colorBSlider = value;
                this.RaisePropertyChanged("ColorBSlider");
                ColorBString = value.ToString();
                if (isChangeColor == false)
                {
                    SelectColor = Color.FromRgb((byte)ColorRSlider, (byte)ColorGSlider, (byte)ColorBSlider);
                    SelectBrush = new SolidColorBrush(SelectColor);
                }
            }
        }

        public WindowSelectColor()
        {
            InitializeComponent();
            DataContext = this;

            // Starting at white sets all three sliders and strings to 255 and fills the preview
            // brush.
            SelectColor = Colors.White;
        }
        /// <summary>
        /// Expects the event source to be a TextBlock with a SolidColorBrush background; any other
        /// kind of sender makes a cast throw. Color.FromRgb drops the swatch's alpha and always
        /// uses 255.
        /// </summary>
        private void btnBlack_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            TextBlock tb = (TextBlock)(e.Source);
            SelectColorString = tb.Text;
            Color col = ((SolidColorBrush)tb.Background).Color;
            SelectColor = Color.FromRgb(col.R, col.G, col.B);
        }

        /// <summary>
        /// Resolves the name before setting DialogResult, because setting it closes the dialog.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            getKnownColorName();
            DialogResult = true;
        }

        /// <summary>
        /// Falls back to the ColorConverter string, such as #FFFF0000, and then looks for a public
        /// static Colors property with an equal color. Red would therefore be returned as Red. When
        /// several names share one value, the first one returned by reflection wins.
        /// </summary>
        private void getKnownColorName()
        {
            Type type = typeof(System.Windows.Media.Colors);
            System.Reflection.BindingFlags bindes = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public;
            System.Reflection.PropertyInfo[] propertyInfo = type.GetProperties(bindes);

            ColorConverter cc = new ColorConverter();
            SelectColorString = cc.ConvertToString(SelectColor);

            int hit = -1;
            for(int i=0;i< propertyInfo.Length; i++)
            {
                Color color = (Color)(propertyInfo[i].GetValue(null,null));
                if(SelectColor== color)
                {
                    hit = i;
                    break;
                }
            }
            if(hit!=-1)
            {
                SelectColorString = propertyInfo[hit].Name;
            }

        }

        public event PropertyChangedEventHandler PropertyChanged;


        protected void RaisePropertyChanged(string propertyName)
        {
            // Copying the handler first means a subscriber that detaches between the null check
            // and the call cannot cause a null invocation.
            var e = PropertyChanged;
            if (e != null)
            {
                e(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
