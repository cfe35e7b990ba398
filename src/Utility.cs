/*
 * Helpers for the clipboard list view. ClipDataItem wraps one stored clipboard entry, loading its
 * thumbnail only when first read and tidying its description each time it is read. setTypeIcon
 * turns an entry's format names into one icon per format category. The file helpers copy or delete
 * directory trees, and IsSameClipboard compares two clipboard data objects format by format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Media;
using System.Collections.ObjectModel;
using Hnc.Controls;
using CloudClipboardLib;
using CloudClipboardLib.clipboard;
using System.Windows.Media.Imaging;

namespace CloudClipboard
{
    public class Utility
    {
        #region 22.04.28. api 호환 확장성 cs 함수
        /// <summary>
        /// Holder for one format icon shown in an entry's icon row; setTypeIcon fills a collection
        /// of these.
        /// </summary>
        public class IconItem
        {
            ImageSource icon;
            public ImageSource Icons { get => icon; set => icon = value; }
        }
        #endregion

        /// <summary>
        /// View model for one clipboard entry. The constructor taking ClipboardData copies only id,
        /// thumbnail path and description, so localPath, thumb and types stay null until set.
        /// </summary>
        public class ClipDataItem
        {
            string id;
            public string Id { get => id; set => id = value; }

            /// <summary>
            /// clipData 가 있는 최종 경로
            /// </summary>
            string clipDataPath;
            public string localPath { get => clipDataPath; set => clipDataPath = value; }

            /// <summary>
            /// thumbnail 경로
            /// </summary>
            ImageSource imgsrc;
            public ImageSource thumb { get => imgsrc; set => imgsrc = value; }
            string thumbnailpath;
            public string Thumbnailpath { get => thumbnailpath; set => thumbnailpath = value; }
            string thumbnailId;
            public string ThumbnailId { get => thumbnailId; set => thumbnailId = value; }

            /// <summary>
            /// Format names of the entry, as handed to setTypeIcon.
            /// </summary>
            List<string> clipDataTypes;
            public List<string> types { get => clipDataTypes; set => clipDataTypes = value; }

            /// <summary>
            /// Returns the cached thumb if one is set. Otherwise it loads the image from
            /// Thumbnailpath and stores it in thumb, so the file is read only on the first call. It
            /// returns null when neither is set.
            /// </summary>
            public ImageSource Thumbnail {
                get
                {
                    if (thumb != null)
                    {
                        return thumb;
                    }
                    else if (Thumbnailpath != null)
                    {
                        BitmapImage bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        // new Uri(string) needs an absolute path here; a relative string throws
                        // UriFormatException.
                        bitmapImage.UriSource = new Uri(Thumbnailpath);
                        // OnLoad reads the whole image into memory at EndInit, so the bitmap keeps
                        // no hold on the thumbnail file afterwards.
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitmapImage.EndInit();
                        thumb = bitmapImage;
                        return thumb;
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            string descriptionText;
            public string description { get => descriptionText; set => descriptionText = value; }

            public string Description 
            { 
                // Writes the cleaned text back into description, so each read works on the result
                // of the previous one.
                get
                {
                    if(description != null)
                    {
                        // Text longer than 300 characters is first passed through
                        // CloudClipboardUtils.makeDescription; the trimming below applies either
                        // way.
                        if (description.Length > 300)
                            description = CloudClipboardUtils.makeDescription(description);

                        // Each Trim removes only its own character set from both ends, and the
                        // calls run in this order. For example, "\r\n  text\r\n" loses the outer
                        // "\r\n" first and then the spaces, which gives "text".
                        description = description.Trim(Environment.NewLine.ToCharArray());
                        description = description.Trim('\n');
                        description = description.Trim('\t');
                        description = description.Trim(' ');
                        // Inner line breaks become spaces so the description shows on one line;
                        // "a\r\nb" becomes "a b" on Windows, and any lone '\n' or '\r' left over
                        // also becomes a space.
                        description = description.Replace(Environment.NewLine.ToString(), " ").Replace('\n', ' ').Replace('\r', ' ');
                        return description;
                    }
                    else
                    {
                        return null;
                    }
                } 
            }

            public ClipDataItem(ClipboardData data)
            {
                Id = data.id;
                Thumbnailpath = data.thumbnailpath;
                description = data.description;
            }
            public ClipDataItem() { }
        }

        #region bitmap source to bitmap
        public static System.Drawing.Bitmap BitmapSourceToBitmap(BitmapSource bitmapSource)
        {
            if (bitmapSource == null)
            {
                return null;
            }
            // CopyPixels copies bytes with no format conversion, so the source is first converted to
            // 32 bits per pixel in premultiplied BGRA order, the layout of Format32bppPArgb.
            // Int32Rect.Empty selects the whole image.
            bitmapSource = new FormatConvertedBitmap(bitmapSource, PixelFormats.Pbgra32, null, 0);
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(bitmapSource.PixelWidth, bitmapSource.PixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            // The bitmap is locked write-only in the same 32bpp premultiplied format, so
            // CopyPixels can write straight into its buffer. That buffer is Height * Stride bytes
            // long, which is the size passed below.
            System.Drawing.Imaging.BitmapData data = bitmap.LockBits(
                    new System.Drawing.Rectangle(System.Drawing.Point.Empty, bitmap.Size),
                    System.Drawing.Imaging.ImageLockMode.WriteOnly,
                    System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

            bitmapSource.CopyPixels(
                System.Windows.Int32Rect.Empty,
                data.Scan0,
                data.Height * data.Stride,
                data.Stride);

            bitmap.UnlockBits(data);
            

            // The caller receives a new Bitmap and is responsible for disposing it.
            return bitmap;
        }

        #endregion

        #region type icon 갱신
        /// <summary>
        /// Rebuilds iconCollection from the format names in types. Each name is matched against the
        /// checks in a fixed order: html, text, image, word, cell, show, hwp and then any other
        /// supported format. The first check that matches decides its category, so a name never
        /// counts twice. Each category adds at most one icon, and icons appear in the order their
        /// category first occurs in types.
        /// </summary>
        public static void setTypeIcon(ObservableCollection<IconItem> iconCollection, List<string> types)
        {
            if (null == iconCollection)
                return;

            if (null != iconCollection)
            {
                // The collection is emptied before the icons are added, so it ends up holding only
                // this call's icons.
                iconCollection.Clear();
            }

            // One flag per category records that the category has been handled, so repeated
            // formats of the same category are skipped.
            bool isAdd_html = false;
            bool isAdd_txt = false;
            bool isAdd_image = false;
            bool isAdd_word = false;
            bool isAdd_cell = false;
            bool isAdd_show = false;

            bool isAdd_hwp = false;

            bool isAdd_other = false;

            foreach (var type in types)
            {
                if (CloudClipboardUtils.isTypeHtml(type))
                {
                    if (isAdd_html)
                        continue;

                    // The flag is set before the image is looked up. If GetImage returns null, the
                    // category adds no icon and later names of that category do not try again.
                    isAdd_html = true;

                    var typeitem = new IconItem();

                    var img = App.Instance.FrameEngine.ControlEngine.ImageManager.GetImage("ic_format_html.png", Hnc.Controls.Manager.ImageCategory.Normal);

                    if (null != img)
                    {
                        // Only the image's Source is kept; the wrapper returned by GetImage is
                        // disposed straight after.
                        typeitem.Icons = img.Source;
                        img.Dispose();
                        img = null;
                        iconCollection.Add(typeitem);
                    }
                }
                else if (CloudClipboardUtils.isTypeText(type))
                {
                    if (isAdd_txt)
                        continue;

                    isAdd_txt = true;

                    var typeitem = new IconItem();

                    var img = App.Instance.FrameEngine.ControlEngine.ImageManager.GetImage("ic_format_text.png", Hnc.Controls.Manager.ImageCategory.Normal);

                    if (null != img)
                    {
                        typeitem.Icons = img.Source;
                        img.Dispose();
                        img = null;
                        iconCollection.Add(typeitem);
                    }
                }
                else if (CloudClipboardUtils.isTypeImage(type))
                {
                    if (isAdd_image)
                        continue;

                    isAdd_image = true;

                    var typeitem = new IconItem();

                    var img = App.Instance.FrameEngine.ControlEngine.ImageManager.GetImage("ic_format_image.png", Hnc.Controls.Manager.ImageCategory.Normal);

                    if (null != img)
                    {
                        typeitem.Icons = img.Source;
                        img.Dispose();
                        img = null;
                        iconCollection.Add(typeitem);
                    }
                }
                else if (CloudClipboardUtils.isTypeWord(type))
                {
                    if (isAdd_word)
                        continue;

                    isAdd_word = true;

                    var typeitem = new IconItem();

                    var img = App.Instance.FrameEngine.ControlEngine.ImageManager.GetImage("ic_format_word.png", Hnc.Controls.Manager.ImageCategory.Normal);

                    if (null != img)
                    {
                        typeitem.Icons = img.Source;
                        img.Dispose();
                        img = null;
                        iconCollection.Add(typeitem);
                    }
                }
                else if (CloudClipboardUtils.isTypeCell(type))
                {
                    if (isAdd_cell)
                        continue;

                    isAdd_cell = true;

                    var typeitem = new IconItem();

                    var img = App.Instance.FrameEngine.ControlEngine.ImageManager.GetImage("ic_format_cell.png", Hnc.Controls.Manager.ImageCategory.Normal);

                    if (null != img)
                    {
                        typeitem.Icons = img.Source;
                        img.Dispose();
                        img = null;
                        iconCollection.Add(typeitem);
                    }
                }
                else if (CloudClipboardUtils.isTypeShow(type))
                {
                    if (isAdd_show)
                        continue;

                    isAdd_show = true;

                    var typeitem = new IconItem();

                    var img = App.Instance.FrameEngine.ControlEngine.ImageManager.GetImage("ic_format_show.png", Hnc.Controls.Manager.ImageCategory.Normal);

                    if (null != img)
                    {
                        typeitem.Icons = img.Source;
                        img.Dispose();
                        img = null;
                        iconCollection.Add(typeitem);
                    }
                }
                else if (CloudClipboardUtils.isTypeHwp(type))
                {
                    if (isAdd_hwp)
                        continue;

                    isAdd_hwp = true;

                    var typeitem = new IconItem();

                    var img = App.Instance.FrameEngine.ControlEngine.ImageManager.GetImage("ic_format_hwp.png", Hnc.Controls.Manager.ImageCategory.Normal);

                    if (null != img)
                    {
                        typeitem.Icons = img.Source;
                        img.Dispose();
                        img = null;
                        iconCollection.Add(typeitem);
                    }
                }
                else if (CloudClipboardUtils.isTypeSupport(type))
                {
                    if (isAdd_other)
                        continue;

                    isAdd_other = true;

                    var typeitem = new IconItem();

                    var img = App.Instance.FrameEngine.ControlEngine.ImageManager.GetImage("ic_format_etc.png", Hnc.Controls.Manager.ImageCategory.Normal);

                    if (null != img)
                    {
                        typeitem.Icons = img.Source;
                        img.Dispose();
                        img = null;
                        iconCollection.Add(typeitem);
                    }
                }
            }
        }
       
        #endregion

        #region 폴더 및 파일 복사 함수
        /// <summary>
        /// Copies the files of sourceDirName into destDirName and, if copySubDirs is set, recurses
        /// into each subdirectory. It throws DirectoryNotFoundException when the source is missing.
        /// </summary>
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // Subdirectories are listed before the destination is created, so a destination inside
            // the source does not appear in this top-level list.
            DirectoryInfo[] dirs = dir.GetDirectories();

            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the file contents of the directory to copy.
            FileInfo[] files = dir.GetFiles();

            foreach (FileInfo file in files)
            {
                // Create the path to the new copy of the file.
                string temppath = Path.Combine(destDirName, file.Name);

                // Copy the file.
                file.CopyTo(temppath, false);
            }

            // If copySubDirs is true, copy the subdirectories.
            if (copySubDirs)
            {

                foreach (DirectoryInfo subdir in dirs)
                {
                    // Create the subdirectory.
                    string temppath = Path.Combine(destDirName, subdir.Name);

                    // Copy the subdirectories.
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }
        /// <summary>
        /// Deletes a directory tree from the bottom up: files first, then subdirectories by
        /// recursion, then the now-empty directory. A missing directory is a no-op.
        /// </summary>
        public static void DeleteDirectory(string target_dir)
        {
            if (!Directory.Exists(target_dir))
                return;

            string[] files = Directory.GetFiles(target_dir);
            string[] dirs = Directory.GetDirectories(target_dir);

            foreach (string file in files)
            {
                try
                {
                    // The attributes are reset to Normal first so that read-only files can be
                    // deleted.
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
                catch { }
            }

            foreach (string dir in dirs)
            {
                DeleteDirectory(dir);
            }

            try
            {
                // With recursive false the call fails on a non-empty directory; that failure is
                // swallowed, so the caller gets no sign that anything was left behind.
                Directory.Delete(target_dir, false);
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Returns true only when both objects list the same number of formats, with at least one,
        /// and each format of data1 is present in data2. For example, if data1 has A and B while
        /// data2 has A and C, the check fails at B. Formats that fail isTypeSupport only need to be
        /// present; their values are not compared.
        /// </summary>
        public static bool IsSameClipboard(System.Windows.Forms.IDataObject data1, System.Windows.Forms.IDataObject data2)
        {
            if (data1 == null || data2 == null)
                return false;

            string[] data1TypeList = data1.GetFormats();
            string[] data2TypeList = data2.GetFormats();

            if (data1TypeList == null || data2TypeList == null)
                return false;

            if (data1TypeList.Length == data2TypeList.Length && data1TypeList.Length > 0)
            {
                foreach (var type1 in data1TypeList)
                {
                    if (data2.GetDataPresent(type1))
                    {
                        // Supported formats also need equal values, either by Equals or by
                        // identical byte arrays from CloudClipboardUtils.toBytes.
                        if (CloudClipboardUtils.isTypeSupport(type1))
                        {
                            // If either value is null, the format is treated as matching. Values
                            // that Equals tells apart, such as two streams or images read from the
                            // clipboard, still match when their saved bytes are the same.
                            byte[] bytes1 = CloudClipboardUtils.toBytes(data1.GetData(type1));
                            byte[] bytes2 = CloudClipboardUtils.toBytes(data2.GetData(type1));
                            if (data1.GetData(type1) != null && data2.GetData(type1) != null &&
                            !data1.GetData(type1).Equals(data2.GetData(type1)) &&
                            !(bytes1 != null && bytes2 != null && bytes1.SequenceEqual(bytes2)))
                                return false;
                        }
                    }
                    else
                        return false;
                }
            }
            else
                return false;

            return true;
        }
    }
}
