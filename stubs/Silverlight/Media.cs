// Stand-in of Silverlight 4's media types (System.Windows.Media, .Media.Imaging, .Shapes): colours,
// brushes, font weights, bitmaps read from "/Assembly;component/Path" resources, and shapes. Nothing is drawn.
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
        public override string ToString() { return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B); }
    }

    public static class Colors
    {
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color LightGray { get { return Color.FromArgb(255, 211, 211, 211); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
        public static Color Purple { get { return Color.FromArgb(255, 128, 0, 128); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
    }

    public abstract class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        /// <summary>
        /// A plain property in this stub, so it cannot be bound or animated, unlike Silverlight,
        /// where Color is backed by ColorProperty.
        /// </summary>
        public Color Color { get; set; }
        public override string ToString() { return Color.ToString(); }
    }

    public abstract class ImageSource : DependencyObject
    {
    }

    public struct FontWeight
    {
        internal int Weight;
        public override string ToString() { return Weight.ToString(); }
    }

    public static class FontWeights
    {
        public static FontWeight Bold { get { return new FontWeight { Weight = 700 }; } }
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>A bitmap from the resources of the assembly its URI names; a missing resource throws.</summary>
    public class BitmapImage : ImageSource
    {
        public BitmapImage() { }

        /// <summary>
        /// Throws here when the resource is missing, unlike Silverlight, which decodes the image
        /// later and reports a failure through the ImageFailed event.
        /// </summary>
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
            using (var stream = Application.OpenResource(uriSource))
                if (stream == null)
                    throw new FileNotFoundException("Image resource not found: " + uriSource);
        }

        public Uri UriSource { get; set; }
    }
}

namespace System.Windows.Shapes
{
    using System.Windows.Media;

    public abstract class Shape : FrameworkElement
    {
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(Shape), null);

        public Brush Fill { get { return (Brush)GetValue(FillProperty); } set { SetValue(FillProperty, value); } }
    }

    public class Rectangle : Shape
    {
    }

    public class Path : Shape
    {
    }
}

// Namespaces the parts import without using a type of them; each holds one internal placeholder.
namespace System.Windows.Ink { internal class InkPlaceholder { } }
namespace System.Windows.Media.Animation { internal class AnimationPlaceholder { } }
namespace System.Windows.Documents { internal class DocumentsPlaceholder { } }
