using System;
using System.Windows.Data;
using System.IO;
using System.Windows.Media.Imaging;

namespace DS_Lite_WPF
{
    public class ImagePathConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Loads an image file into a BitmapImage. Returns null for null, empty or missing paths.
        /// OnLoad reads the whole file during EndInit, so the file is not held open afterwards.
        /// A relative path is taken from the working directory, as File.Exists takes it.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string path = (string)value;
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            if (!File.Exists(path))
            {
                return null;
            }

            var BitmapImage = new BitmapImage();
            BitmapImage.BeginInit();
            BitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            BitmapImage.UriSource = new Uri(Path.GetFullPath(path));
            BitmapImage.EndInit();
            
            return BitmapImage;                        
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way binding is supported.
            throw new NotSupportedException();
        }

        #endregion
    }
}
