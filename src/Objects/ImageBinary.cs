/*
 * Pairs an image with a 16-byte fingerprint so that images whose encoded bytes match compare equal
 * and hash alike. The constructor encodes the image in its own format, or as PNG when no encoder
 * exists for that format, and takes the MD5 of the bytes; if encoding throws, a random Guid is
 * used so the image matches no other. Equals compares the 16 bytes, and GetHashCode uses part of
 * the first eight.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;

namespace JalvoRia.PDF.Objects
{
    /// <summary>
    /// 画像とその内容のハッシュを保持する
    /// </summary>
    public class ImageBinary
    {
        #region フィールド

        /// <summary>
        /// 画像
        /// </summary>
        protected Image m_Image;
        /// <summary>
        /// 内容（エンコードしたバイト列）のハッシュ
        /// </summary>
        protected byte[] m_Hash;
        /// <summary>
        /// ハッシュの上位64ビット
        /// </summary>
        internal long upperHash;

        #endregion

        #region コンストラクタ

        public ImageBinary(Image image)
        {
            m_Image = image;
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    ImageFormat format = image.RawFormat;
                    if (Array.Find(ImageCodecInfo.GetImageEncoders(), e => e.FormatID == format.Guid) == null)
                    {
                        format = ImageFormat.Png;
                    }
                    image.Save(ms, format);
                    using (MD5 md5 = MD5.Create())
                    {
                        m_Hash = md5.ComputeHash(ms.ToArray());
                    }
                }
            }
            catch
            {
                // cannot be encoded: ImageObject embeds the dummy image; equal to no other image
                m_Hash = Guid.NewGuid().ToByteArray();
            }
            // MD5 digests and Guid bytes are both 16 bytes long, so reading eight bytes here and
            // comparing index by index in Equals stays inside both arrays.
            upperHash = BitConverter.ToInt64(m_Hash, 0);
        }

        #endregion

        #region プロパティー

        /// <summary>
        /// エンコードしたバイト列を保持する場合：true
        /// </summary>
        public bool IsBinary
        {
            // True only when null was passed to the constructor.
            get { return m_Image == null; }
        }

        #endregion

        #region メソッド

        public Image ReadImage()
        {
            return m_Image;
        }

        /// <summary>
        /// ReadImageで開いたものを解放する（渡された画像は解放しない）
        /// </summary>
        public void CloseImage()
        {
        }

        public override bool Equals(object obj)
        {
            ImageBinary other = obj as ImageBinary;
            if (other == null)
            {
                return false;
            }
            for (int i = 0; i < m_Hash.Length; i++)
            {
                if (m_Hash[i] != other.m_Hash[i])
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            // The cast keeps the low 32 bits of upperHash, so instances that Equals calls equal
            // also return equal hash codes.
            return (int)upperHash;
        }

        /// <summary>
        /// 再エンコードできない画像の代わりに埋め込む空の画像
        /// </summary>
        public static Image CreateDummyImage()
        {
            Bitmap bmp = new Bitmap(1, 1);
            bmp.SetPixel(0, 0, Color.White);
            return bmp;
        }

        #endregion
    }
}
