/*
 * Static helpers that convert images between WPF sources, GDI+ bitmaps and byte arrays, and that
 * read and write an XML settings file under the roaming application data folder. Other helpers
 * manage a temp folder of image files, build HTML drag-and-drop data and strip markup from text.
 * SaveUserConfig writes values from the PrivevanQOptions singleton. GetUserConfig and
 * SaveUserConfig build the same folder and file path, so their path pieces must stay in step.
 * SaveTempImage and DeleteTemporaryFolder share one temp subfolder. Several methods log or print a
 * failure and return null or false instead of throwing.
 */
namespace ResponseSystem.Model.Helpers
{
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Net;
    using System.Security.Permissions;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Xml.Linq;
    using log4net;
    using System;
    public static class Helper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Helper));
        public static readonly string OPTS = na.nu.MK();

        [SecurityPermission(SecurityAction.LinkDemand)]
        public static byte[] BitmapSourceToByteArray(BitmapSource bSource)
        {
            using (var ms = new MemoryStream())
            {
                // The source becomes one frame, and the encoder writes it as a complete BMP file
                // into the memory stream.
                var encoder = new BmpBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bSource));
                encoder.Save(ms);
                return ms.GetBuffer();
            }
        }

        public static Bitmap ByteArrayToBitmap(byte[] array)
        {
            using (var stream = new MemoryStream(array))
            {
                // The Bitmap is copied from the decoded image, so it does not need the stream
                // after the stream is disposed.
                using (var decoded = Image.FromStream(stream))
                {
                    return new Bitmap(decoded);
                }
            }
        }

        public static ImageSource ByteArrayToImageSource(byte[] imageBytes)
        {
            BitmapImage image = null;

            try
            {
                image = new BitmapImage();
                image.BeginInit();
                // The stream is left open because the BitmapImage reads from it as its source.
                image.StreamSource = new MemoryStream(imageBytes);
                image.EndInit();
            }
            catch (Exception ex)
            {
                // Null bytes make the MemoryStream constructor throw. Undecodable data makes
                // initialisation throw. Both are caught, so the caller receives null rather than
                // an exception.
                log.Warn(ex);
                image = null;
            }

            return image;
        }

        public static bool TaskbarSupport()
        {
            var v = Environment.OSVersion;
            var version = v.Version;
            if (v.Platform == PlatformID.Win32NT)
            {
                var ms = version.Major;

                // Only Windows NT with major version 6 and a nonzero minor version counts. For
                // example, 6.1 and 6.3 give true, while 6.0, 5.1 and 10.0 give false.
                return (ms == 6 && version.Minor != 0);
            }

            return false;
        }

        /// <summary>
        /// Reads the settings file written by SaveUserConfig. A missing file gives null. A file
        /// that fails to load is logged and also gives null, so callers must check for null.
        /// </summary>
        public static XDocument GetUserConfig()
        {
            var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + na.nu.Mc();

            var filePath = folderPath + na.nu.MD();

            if (File.Exists(filePath))
            {
                try
                {
                    return XDocument.Load(filePath, LoadOptions.None);
                }
                catch (Exception e)
                {
                    log.Error(na.nu.Md(), e);
                    return null;
                }
            }
            else return null;
        }

        /// <summary>
        /// Returns true only when the settings folder exists or is created and the document is
        /// saved. Any value already in the file is replaced by the current options.
        /// </summary>
        public static bool SaveUserConfig()
        {
            var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + na.nu.Mc();

            var filePath = folderPath + na.nu.MD();

            try //create the folder if it doesn't exist.
            {
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
            }
            catch (IOException ex)
            {
                log.ErrorFormat(na.nu.ME(), ex);
                return false;
            }
            catch (Exception ex)
            {
                // Non-IO failures, such as denied access, take the same logged path as IOException
                // and give false.
                log.ErrorFormat(na.nu.ME(), ex);
                return false;
            }

            // One root element holds seven children, one per option. The bool options are written
            // through XElement's value formatting as true or false.
            var doc = new XDocument(new object[]
            {
                new XElement(na.nu.bj(), new object[]
                {
                    new XElement(na.nu.bk(), PrivevanQOptions.Instance.Username),
                    new XElement(na.nu.bL(), PrivevanQOptions.Instance.Password),
                    new XElement(na.nu.bK(), PrivevanQOptions.Instance.SaveCredentials),
                    new XElement(na.nu.bM(), PrivevanQOptions.Instance.ProxyUsername),
                    new XElement(na.nu.bm(), PrivevanQOptions.Instance.ProxyPassword),
                    new XElement(na.nu.bl(), PrivevanQOptions.Instance.SaveProxyCredentials),
                    new XElement(PrivevanQOptions.LastMessageIDElement, PrivevanQOptions.Instance.LastMessageID)
                })
            });

            try
            {
                doc.Save(filePath);
            }
            catch (IOException ex)
            {
                // Only IOException is caught around the save. Other exceptions from doc.Save reach
                // the caller.
                log.Error(na.nu.Me(), ex);
                return false;
            }

            return true;
        }

        public static bool SaveTempImage(byte[] fileData,string extension, out string newFilePath)
        {
            // newFilePath stays null unless the write succeeds. A caller should use it only when
            // the result is true.
            newFilePath = null;
            try
            {
                // GetTempPath ends with a directory separator, so plain concatenation yields a
                // subfolder of the temp directory.
                var folderPath = Path.GetTempPath() + na.nu.MF();
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                // Path.ChangeExtension replaces or adds the extension. It accepts the extension
                // with or without a leading dot, and null removes it.
                var fileName = Path.ChangeExtension(na.nu.Mf(), extension);

                var filePath = Path.Combine(folderPath, fileName);
                File.WriteAllBytes(filePath, fileData);
                newFilePath = filePath;
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            return false;
        }

        /// <summary>
        /// Recursively deletes the temp subfolder used by SaveTempImage. A missing folder counts as
        /// success. A failure, for example a file still in use, is printed and gives false.
        /// </summary>
        public static bool DeleteTemporaryFolder()
        {
            try
            {
                var folderPath = Path.GetTempPath() + na.nu.MF();
                if (Directory.Exists(folderPath))
                {
                    Directory.Delete(folderPath,true);
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            return false;

        }

        public static string CreateHtmlDataForDrop(string htmlFragment)
        {
            var sb = new StringBuilder();
            var StartFragment = na.nu.MG();
            var EndFragment = na.nu.Mg();
            var EndHTML = na.nu.MH();

            // The UTF-8 byte length is taken after each of the four parts is appended. This gives
            // the byte offsets where the following part starts, for example 105 if the first part
            // is 105 bytes long.
            sb.Append(StartFragment);
            // Offsets are counted in UTF-8 bytes, not chars, so they match the encoded data.
            var startFragmentCoordinate = Encoding.UTF8.GetByteCount(sb.ToString());
            sb.Append(EndFragment);
            var endFragmentCoordinate = Encoding.UTF8.GetByteCount(sb.ToString());
            sb.Append(htmlFragment);
            var endFragmentConvertedCoordinate = Encoding.UTF8.GetByteCount(sb.ToString());
            sb.Append(EndHTML);
            var endHTMLCoordinate = Encoding.UTF8.GetByteCount(sb.ToString());

            // Offsets are measured before the placeholders are replaced. Each formatted number
            // must therefore be exactly as long as its placeholder, or every later offset would
            // point to the wrong byte.
            sb.Replace(na.nu.Mh(), startFragmentCoordinate.ToString(na.nu.MI()));
            sb.Replace(na.nu.Mi(), endHTMLCoordinate.ToString(na.nu.MI()));
            sb.Replace(na.nu.MJ(), endFragmentCoordinate.ToString(na.nu.MI()));
            sb.Replace(na.nu.Mj(), endFragmentConvertedCoordinate.ToString(na.nu.MI()));

            return sb.ToString();
        }

        public static string StripHTML(string htmlString)
        {
            var pattern = na.nu.dj();
            // Decoding runs after the pattern is removed. An entity such as &lt; therefore becomes
            // a literal < that is kept in the result. A null input makes Regex.Replace throw.
            var decoded = Regex.Replace(htmlString, pattern, string.Empty);
            return WebUtility.HtmlDecode(decoded);
        }
    }
}
