namespace RDMSSystemEngine
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Text;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media.Imaging;

    using RDMSSystemEngine.Classes;

    using System.Drawing;
    using System.Windows.Controls;

    using log4net;

    using DataTable = System.Data.DataTable;
    using MessageBox = System.Windows.MessageBox;
    using Size = System.Drawing.Size;

    /// <summary>
    /// The utilities.
    /// </summary>
    public static class Utilities
    {
        #region Static Fields

        /// <summary>
        /// The log.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        #region Public Methods and Operators

        /// <summary>
        /// The set language dictionary.
        /// </summary>
        /// <param name="currentWindow">
        /// The current window.
        /// </param>
        /// <param name="dict">
        /// The dict.
        /// </param>
        public static void SetLanguageDictionary(dynamic currentWindow, ResourceDictionary dict)
        {
            try
            {
                currentWindow.Resources.MergedDictionaries.Add(dict);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The show database error message.
        /// </summary>
        public static void ShowDatabaseErrorMessage(dynamic currentWindow)
        {
            OnTopInfoWindow.Show(
                (string)currentWindow.Resources["admin_DbError"], 
                MessageBoxButton.OK, 
                currentWindow as Window);
        }
        /// <summary>
        /// The do login.
        /// </summary>
        /// <param name="userName">
        /// The user name.
        /// </param>
        /// <param name="password">
        /// The password.
        /// </param>
        /// <param name="certificate">
        /// The certificate.
        /// </param>
        /// <returns>
        /// The System.Nullable`1[T -&gt; System.Boolean].
        /// </returns>
        public static bool? DoLogin(string userName, string password, 
            System.Security.Cryptography.X509Certificates.X509Certificate2 certificate = null)
        {
            try
            {
                return DbMethods.GetUserInformation(userName, password, false, certificate);
            }
            catch 
            {
                return null;
            }
        }

        /// <summary>
        /// The get md 5 hash.
        /// </summary>
        /// <param name="input">
        /// The input.
        /// </param>
        /// <returns>
        /// The System.String.
        /// </returns>
        public static string GetMd5Hash(string input)
        {
            using (MD5 md5Hash = MD5.Create())
            {
                var data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

                var sBuilder = new StringBuilder();

                foreach (var t in data)
                {
                    sBuilder.Append(t.ToString("x2"));
                }

                return sBuilder.ToString();
            }
        }


        /// <summary>
        /// The verify md 5 hash.
        /// </summary>
        /// <param name="input">
        /// The input.
        /// </param>
        /// <param name="hash">
        /// The hash.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        public static bool VerifyMd5Hash(string input, string hash)
        {
            string hashOfInput = GetMd5Hash(input);

            StringComparer comparer = StringComparer.OrdinalIgnoreCase;

            return 0 == comparer.Compare(hashOfInput, hash);
        }

        public static BitmapSource ToBitmapSource(Bitmap source, int size = 16, int newWidth = 0, int newHeigth = 0)
        {
            if (source != null)
            {
                Size newSize = GetNewSize(source, size, newWidth, newHeigth);
                var bitsToShow = new Bitmap(source, newSize);
                IntPtr pointer = bitsToShow.GetHbitmap();
                BitmapSource bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(
                    pointer,
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
                DeleteObject(pointer);
                bitsToShow.Dispose();
                bitsToShow = null;
                return bitmapSource;
            }

            return null;
        }

        private static Size GetNewSize(Bitmap source, int size, int newWidth, int newHeigth)
        {
            return GetNewSize(size, newWidth, newHeigth, source.Width, source.Height);
        }

        public static Size GetNewSize(
            int size, int newWidth, int newHeigth, int sourceWidth, int sorceHeigth, bool onlyShrink = false, bool forRTF = false)
        {
            double scale = 1;
            Size newSize = size == 0 ? new Size(sourceWidth, sorceHeigth) : new Size(size, size);
            if (newWidth > 0 || newHeigth > 0)
            {
                if (sourceWidth > newWidth || sorceHeigth > newHeigth)
                {
                    double scaleWidth = (double)newWidth / sourceWidth;
                    double scaleHeigth = (double)newHeigth / sorceHeigth;

                    if (newWidth == 0)
                    {
                        scale = scaleWidth > scaleHeigth ? scaleWidth : scaleHeigth;
                    }

                    if (newHeigth == 0)
                    {
                        scale = scaleWidth > scaleHeigth ? scaleWidth : scaleHeigth;
                    }

                    if (forRTF)
                    {
                        if (onlyShrink)
                        {
                            if (scaleWidth < scaleHeigth)
                            {
                                scale = scaleWidth;
                            }
                            else if (scaleHeigth < scaleWidth)
                            {
                                scale = scaleHeigth;
                            }
                        }
                    }

                    if (onlyShrink && scale > 1)
                    {
                        scale = 1;
                    }
                    newSize = new Size((int)(sourceWidth * scale), (int)(sorceHeigth * scale));
                }
            }

            return newSize;
        }

        /// <summary>
        /// The enable disable child windows.
        /// </summary>
        /// <param name="baseWindow">
        /// The base window.
        /// </param>
        /// <param name="hide">
        /// The hide.
        /// </param>
        public static void EnableDisableChildWindows(Window baseWindow, bool hide)
        {
            if (hide)
            {
                foreach (var win in baseWindow.OwnedWindows)
                {
                    EnableDisableChildWindows(win as Window, hide);
                }

                try
                {
                    baseWindow.IsEnabled = false;
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    baseWindow.IsEnabled = true;
                }
                catch
                {
                }

                if (baseWindow.IsVisible)
                {
                    foreach (var win in baseWindow.OwnedWindows)
                    {
                        EnableDisableChildWindows(win as Window, hide);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces every character that a file name may not hold.
        /// </summary>
        public static string ReplaceInvalidFileNameChars(this string fileName, string replacement)
        {
            return string.Join(replacement, fileName.Split(Path.GetInvalidFileNameChars()));
        }

        /// <summary>
        /// The log error.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public static void LogError(object message)
        {
            log.Error(message);
        }

        /// <summary>
        /// The log error.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="ex">
        /// The ex.
        /// </param>
        public static void LogError(object message, Exception ex)
        {
            log.Error(message, ex);
        }

        /// <summary>
        /// The log info.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public static void LogInfo(object message)
        {
            log.Info(message);
        }

        /// <summary>
        /// The log info.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="ex">
        /// The ex.
        /// </param>
        public static void LogInfo(object message, Exception ex = null)
        {
            log.Info(message, ex);
        }

        #endregion
    }
}
