/*
 * Converts an image supplied by an ImageBinary into a PDF image XObject stream whose dictionary
 * and data are filled in place. The constructor, or a later change of EmbedFormat, reads the
 * source image, chooses an embed type with GetFormat and re-encodes the image into a MemoryStream
 * with ResaveImageMemory. If that encoding throws, a dummy image is encoded in its place.
 * UpdateImageData then passes that stream to a per-format helper and fills Type, Subtype, Width,
 * Height, BitsPerComponent, ColorSpace and, where needed, Filter, Mask, SMask and Decode, plus
 * m_MemoryStream. JPEG bytes are embedded unchanged under DCTDecode; BMP, PNG and EMF sources
 * become raw 8-bit RGB, or an 8-bit gray alpha plane, under Flate. GIF data is LZW-decoded into
 * packed palette indices, and its color table is added as a separate object in the shared
 * PDFObjectCollection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using static JalvoRia.PDF.Exception;

namespace JalvoRia.PDF.Objects
{
    /// <summary>
    /// represents the image object in pdf format
    /// </summary>
    public class ImageObject : StreamObject
    {
        #region ImageType enum

        /// <summary>
        /// recognized Image types
        /// </summary>
        public enum ImageType
        {
            /// <summary>
            /// Jpeg image
            /// </summary>
            JPEG,
            /// <summary>
            /// Gif image
            /// </summary>
            GIF,
            /// <summary>
            /// Bitmap image
            /// </summary>
            BMP,
            /// <summary>
            /// Auto detect from original Image Type
            /// </summary>
            AUTO
        };

        #endregion

        #region Public Properties

        /// <summary>
        /// Last format requested for embedding, AUTO by default. The EmbedFormat setter overwrites
        /// it with every value, AUTO included, while _embedFormat records the format actually
        /// written into the stream.
        /// </summary>
        ImageObject.ImageType settingFormat = ImageObject.ImageType.AUTO;
        public ImageObject.ImageType SettingFormat
        {
            set { settingFormat = value; }
            get { return settingFormat; }
        }
        string _name;
        /// <summary>
        /// Gets or Sets the image Name
        /// </summary>
        public string Name
        {
            set { _name = value; }
            get { return _name; }
        }

        /// <summary>
        /// Set only by UpdateImageData from the helper's parsed width, so it describes the
        /// re-encoded stream. For a GIF this is the width from the image descriptor.
        /// </summary>
        float _width;
        /// <summary>
        /// Gets width of original image
        /// </summary>
        public float Width
        {
            get { return _width; }
        }

        float _height;
        /// <summary>
        /// Gets height of original image
        /// </summary>
        public float Height
        {
            get { return _height; }
        }

        /// <summary>
        /// Holds the helper's colorspace array. For JPEG and BMP data this is a single component
        /// count (1, 3 or 4); for GIF data it is the raw palette bytes.
        /// </summary>
        byte[] _colorspace;
        /// <summary>
        /// Gets the Colorspace of the image.
        /// </summary>
        /// <value>Returns 1, 3, or 4 (the color table of a GIF)</value>
        public byte[] ColorSpace
        {
            // Clone returns a copy, so a caller that changes the returned array does not change
            // the stored one.
            get { return (byte[])_colorspace.Clone(); }
        }

        /// <summary>
        /// 8 for JPEG and BMP data; for GIF data it is 1, 2, 4 or 8, as chosen by newBpc.
        /// </summary>
        int _bpc;
        /// <summary>
        /// Gets the Bits Per Component of the Image
        /// </summary>
        public int BPC
        {
            get { return _bpc; }
        }

        /// <summary>
        /// Becomes true only when LoadAlphaImageParameters finds a pixel with alpha below 255. In
        /// that case this object's stream holds that 8-bit alpha plane as DeviceGray instead of
        /// colors. Such an object is the kind UpdateImageData links through SMask when it is passed
        /// in as transparentIObj.
        /// </summary>
        private bool transparentImage = false;
        public bool TransparentImage
        {
            get
            { return transparentImage; }
            set
            { transparentImage = value; }
        }

        /// <summary>
        /// Format actually written into the stream. The constructor sets it from GetFormat and the
        /// EmbedFormat setter replaces it. ResaveImageMemory forces it to JPEG whenever the
        /// requested format is neither BMP nor GIF, so it stays in step with what UpdateImageData
        /// parses.
        /// </summary>
        ImageType _embedFormat;
        /// <summary>
        /// Gets or Sets the Embedding Image Type/
        /// </summary>
        public ImageType EmbedFormat
        {
            get
            {
                return _embedFormat;
            }
            // AUTO only records settingFormat and keeps the current data. Setting the same format
            // again also returns early. Any other change rebuilds the stream and dictionary from
            // the source image.
            set
            {
                settingFormat = value; 
                if (value == ImageType.AUTO)
                    return;
                if (_embedFormat.Equals(value))
                    return;
                // A GIF embed added its palette as a separate object in _objs, reachable only
                // through the ColorSpace reference. That object is replaced by an empty PDFObject
                // at the same number, which must happen before the entry is nulled below.
                if (_embedFormat == ImageType.GIF)
                {
                    _objs.ChangeObject(((ReferenceObject)this.Dictionary["ColorSpace"]).Object.Number, new PDFObject());
                }

                Dictionary["ColorSpace"] = null;
                _embedFormat = value;
                MemoryStream data = new MemoryStream();
                // Clearing drops every entry, including Filter, Mask, SMask and Decode, so
                // UpdateImageData rebuilds the dictionary without leftovers from the previous
                // format.
                Dictionary.Clear();
                // UpdateImageData only ever sets this flag to true, so it must be reset here
                // before the image is re-parsed.
                transparentImage = false;
                // Re-encoding starts from the original source pixels rather than from the current
                // stream data. The source is released by CloseImage once the new data has been
                // parsed.
                Image image = _baseImage.ReadImage();
                try
                {
                    ResaveImageMemory(image, data, _embedFormat);
                }
                catch
                {
                    data = new MemoryStream();

                    Image dummyimg = ImageBinary.CreateDummyImage();
                    ResaveImageMemory(dummyimg, data, _embedFormat);
                    dummyimg.Dispose();
                    dummyimg = null;
                }
                UpdateImageData(data);

                _baseImage.CloseImage();

            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Shared object collection of the document. UpdateImageData adds the GIF palette stream
        /// here, and the EmbedFormat setter replaces that object when it leaves GIF.
        /// </summary>
        private PDFObjectCollection _objs;
        /// <summary>
        /// Source of the pixels. Equals and GetHashCode both delegate to it, so two ImageObjects
        /// built on the same ImageBinary compare equal.
        /// </summary>
        public ImageBinary _baseImage;
        /// <summary>
        /// When not null, and transparency is not disabled, a BMP-route image gets an SMask
        /// reference to this object instead of extracting its own alpha.
        /// </summary>
        private ImageObject transparentIObj;
        /// <summary>
        /// When true, GetFormat sends PNG and EMF sources down the JPEG route, BMP sources are
        /// saved with the plain BMP encoder, and no alpha plane or SMask is produced.
        /// </summary>
        private bool disableTransParent;
        #endregion

        #region Constructors
        /// <summary>
        /// Raw is only a starting value. Each of the GIF, JPEG and BMP branches of UpdateImageData
        /// replaces it.
        /// </summary>
        internal ImageObject()
        {
            m_FilterType = enum_FilterType.Raw;  // default
        }

        /// <summary>
        /// Constructs ImageObject based on ImageBinary object data.
        /// <remarks>
        /// This constructor actually does all the work, except for filling in the stream data.  That work is
        /// done in UpdateImageData
        /// </remarks>
        /// </summary>
        /// <param name="imageBinary">Data for Image</param>
        /// <param name="objs">Associated PDF Objects</param>

        public ImageObject(ImageBinary imageBinary, PDFObjectCollection objs,bool disableTransParent, ImageObject transparentIObj) :
            this()
        {
            // Both flags must be stored before GetFormat, ResaveImageMemory and UpdateImageData
            // run, because each of them reads these flags.
            this.disableTransParent = disableTransParent;
            this.transparentIObj = transparentIObj;

            MemoryStream data = new MemoryStream();

            _objs = objs;

            _baseImage = imageBinary;
            // The image stays open while it is re-encoded into data and is released by CloseImage
            // at the end, after UpdateImageData has taken what it needs.
            Image image = imageBinary.ReadImage();
            
            // GetFormat only returns BMP, GIF or JPEG, so UpdateImageData never reaches its
            // unrecognized-format branch from this constructor.
            _embedFormat = this.GetFormat(image);

            try{
            // Same fallback as in the EmbedFormat setter: if the real image cannot be encoded, a
            // dummy image is encoded instead.
            ResaveImageMemory(image, data, _embedFormat);
            }
            catch
            {
                data = new MemoryStream();

                Image dummyimg = ImageBinary.CreateDummyImage();
                ResaveImageMemory(dummyimg, data, _embedFormat);
                dummyimg.Dispose();
                dummyimg = null;
            }
            UpdateImageData(data);

            imageBinary.CloseImage();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Equals operator
        /// </summary>
        /// <param name="obj">Object to be compared with this ImageObject</param>
        /// <returns>true if the given object is exactly the same as <b>this</b> ImageObject, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            // Comparing against an ImageBinary: the same reference matches. Otherwise, if either
            // side IsBinary, the two never match. Failing both, the Image objects returned by
            // ReadImage are compared with ==, which for Image compares references.
            if (obj is ImageBinary)
            {
                if (this._baseImage == obj)
                    return true;
                else
                {
                    if (_baseImage.IsBinary || ((ImageBinary)obj).IsBinary)
                        return false;
                    if (_baseImage.ReadImage() == ((ImageBinary)obj).ReadImage())
                        return true;
                   return false;
                }
            }
            // Two ImageObjects are equal when their source ImageBinary objects are equal, which
            // matches GetHashCode using the same source.
            if (obj is ImageObject)
            {
                return _baseImage.Equals(((ImageObject)obj)._baseImage);
            }
            return false;
        }

        /// <summary>
        /// this function should be used to clean up something like a file resource on an image
        /// </summary>
        public override void CloseStream()
        {
            // Nulling the field makes a second call do nothing. For JPEG embeds this is the same
            // MemoryStream that was passed into UpdateImageData, so the embedded bytes are
            // released too.
            if (m_MemoryStream != null)
            {
                m_MemoryStream.Close();
                m_MemoryStream.Dispose();
                m_MemoryStream = null;
            }
        }

        /// <summary>
        /// Compute HashCode
        /// </summary>
        /// <returns>HashCode</returns>
        public override int GetHashCode()
        {
            return _baseImage.GetHashCode();
        }
        /// <summary>
        /// Detect Embed Image Type
        /// </summary>
        /// <param name="image">Image</param>
        /// <returns>Embed Image Type</returns>
        protected ImageType GetFormat(Image image)
        {
            // Checks run in order on the decoder's RawFormat. BMP maps to BMP and GIF maps to GIF.
            // EMF and PNG map to BMP only while transparency is enabled. Everything else,
            // including PNG or EMF with transparency disabled, maps to JPEG.
            if (image.RawFormat.Equals(ImageFormat.Bmp))
            {
                return ImageType.BMP;
            }
            else if (image.RawFormat.Equals(ImageFormat.Gif))
            {
                return ImageType.GIF;
            }
            else if (image.RawFormat.Equals(ImageFormat.Emf) && !disableTransParent)
            {
                return ImageType.BMP;
            }
            else if (image.RawFormat.Equals(ImageFormat.Png) && !disableTransParent)
            {
                return ImageType.BMP;
            }
            else
            {
                return ImageType.JPEG;
            }
        }
        /// <summary>
        /// Resave Image data to stream
        /// </summary>
        /// <param name="image">Image</param>
        /// <param name="ostr">Output stream</param>
        /// <param name="format">Image type</param>
        protected void ResaveImageMemory(Image image, Stream ostr, ImageType format)
        {
            // Quality 90 reaches the encoder only on the JPEG and GIF paths and on the BMP path
            // for sources that are not PNG, BMP or EMF. The PNG and BMP branches below pass null
            // parameters instead.
            EncoderParameters encoderParameters = new EncoderParameters(1);
            encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long) 90);
            ImageCodecInfo encoderInfo;

            if (format.Equals(ImageType.BMP))
            {
                // With transparency disabled, every BMP-route image is written with the BMP
                // encoder, so no alpha survives into BMPHelper.
                if (disableTransParent)
                {
                    encoderInfo = GetEncoderInfo("image/bmp");
                    image.Save(ostr, encoderInfo, encoderParameters);
                }
                else
                {
                    if (image.RawFormat.Equals(ImageFormat.Emf))
                    {
                        // A metafile has no pixels of its own, so it is rasterized at its Width by
                        // Height onto a 32-bit ARGB bitmap. The result is saved as PNG so that
                        // BMPHelper can read the alpha channel back from it.
                        Metafile tmp = (Metafile)image;
                        Image newD = new Bitmap(tmp.Width, tmp.Height, PixelFormat.Format32bppArgb);
                        using (Graphics g = Graphics.FromImage(newD))
                        {
                            // Pixel units make the destination rectangle map one-to-one onto the
                            // bitmap's pixels.
                            g.PageUnit = GraphicsUnit.Pixel;
                            g.DrawImage(tmp, new Rectangle(0, 0, tmp.Width, tmp.Height));
                        }
                        encoderParameters = null;
                        encoderInfo = GetEncoderInfo("image/png");
                        newD.Save(ostr, encoderInfo, encoderParameters);
                        newD.Dispose();
                        newD = null;
                    }
                    else
                    {
                        // PNG sources stay PNG, so any alpha channel is kept for
                        // LoadAlphaImageParameters. BMP sources stay BMP.
                        if (image.RawFormat.Equals(ImageFormat.Png))
                        {
                            encoderParameters = null;
                            encoderInfo = GetEncoderInfo("image/png");
                        }
                        else if (image.RawFormat.Equals(ImageFormat.Bmp))
                        {
                            encoderParameters = null;
                            encoderInfo = GetEncoderInfo("image/bmp");
                        }
                        else
                        {
                            // Reached when BMP is requested through EmbedFormat for a source in
                            // another format, for example a JPEG. That source is re-encoded as
                            // BMP.
                            encoderInfo = GetEncoderInfo("image/bmp");
                        }
                        image.Save(ostr, encoderInfo, encoderParameters);
                    }
                }   
            }
            else if (format.Equals(ImageType.GIF))
            {
                // Requesting GIF re-encodes the source with the GIF encoder, whose output
                // GifHelper decodes into palette indices.
                encoderInfo = GetEncoderInfo("image/gif");
                image.Save(ostr, encoderInfo, encoderParameters);
            }
            else
            {
                // Any format other than BMP or GIF is written as JPEG. _embedFormat is updated so
                // that UpdateImageData chooses JpegHelper for these bytes.
                _embedFormat = ImageType.JPEG;
                encoderInfo = GetEncoderInfo("image/jpeg");
                image.Save(ostr, encoderInfo, encoderParameters);
            }

            //set position back at beginning so size/ props will show correctly
            ostr.Seek(0, System.IO.SeekOrigin.Begin);
        }

        /// <summary>
        /// find an encoder, given the mime type
        /// </summary>
        /// <param name="mimeType"> Mime type of encoder </param>
        /// <returns>Encoder to find</returns>
        private static ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            // Linear search over the installed GDI+ encoders for an exact MimeType match. It
            // returns null when no encoder matches.
            int j;
            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }

        /// <summary>
        /// update the image data based on the passed in filestream from ImageObject
        /// </summary>
        /// <remarks>filestream should be at position 0, when returned</remarks>
        /// <param name="istr">Filestream that was used to create ImageBinaryData</param>
        protected void UpdateImageData(Stream istr)
        {
            // Expects a complete encoded image in istr. Each format branch replaces _parameters
            // with the helper's result before the shared width, height and colorspace entries are
            // written.
            IImageHelper _helper;
            ImageParameters _parameters = new ImageParameters();
            //set to beginning so it loads correctly
            istr.Position = 0;

            // Written first, so that after the EmbedFormat setter clears the dictionary these
            // entries are present again.
            Dictionary["Type"] = "/XObject";
            Dictionary["Subtype"] = "/Image";

            //it was opened from an existing PDF, and some constructors don't establish it, so clean up old data
            if (m_MemoryStream != null)
            {
                m_MemoryStream.Close();
                m_MemoryStream.Dispose();
            }
            // Every branch writes into, or replaces, this fresh stream.
            m_MemoryStream = new MemoryStream();

            //Image-dependent operations
            if (_embedFormat == ImageType.GIF)
            {
                ArrayObject alpha = new ArrayObject();
                _helper = new GifHelper();
                // GifHelper decodes the whole LZW image. Its data holds the palette indices,
                // packed at bpc bits per pixel in rows rounded up to whole bytes.
                _parameters = _helper.LoadImageParameters(istr);
                // The decoded indices are stored uncompressed in m_MemoryStream. Flate is the
                // filter under which the stream is written.
                m_FilterType = enum_FilterType.Flate;

                //Make a ColorSpace and put it in as required ColorSpace object
                //notice that changing this will require a fix to BinaryStreamObject

                BinaryStreamObject cs = new BinaryStreamObject(_parameters.colorspace);
                // The palette bytes become their own object in the shared collection, referenced
                // from ColorSpace. The EmbedFormat setter later replaces this object by its
                // number.
                _objs.Add(cs);
                Dictionary["ColorSpace"] = new ReferenceObject(cs);
                //make the transparent color index
                //this needs to be adjusted in the MemoryStream
                if (_parameters.TransparentIndex != -1)
                {
                    // A Mask array of [i i] is a PDF color-key mask that hides every pixel whose
                    // index falls in the range i to i, which here is exactly the transparent
                    // index. Example: index 5 gives [5 5].
                    alpha = new ArrayObject(new object[] { _parameters.TransparentIndex, _parameters.TransparentIndex });
                    Dictionary["Mask"] = alpha;
                }

                m_MemoryStream.Write(_parameters.data, 0, _parameters.data.Length);

                // The indices have already been copied into m_MemoryStream, so the encoded GIF
                // stream is no longer needed.
                istr.Close();
                istr.Dispose();

            }
            else if (_embedFormat == ImageType.JPEG)
            {
                // The JPEG bytes are embedded unchanged under DCTDecode. JpegHelper only scans the
                // headers for width, height and component count, and leaves data null.
                m_FilterType = enum_FilterType.DCTDecode;
                Dictionary["Filter"] = "/DCTDecode";
                _helper = new JpegHelper();
                _parameters = _helper.LoadImageParameters(istr);

                //reset to 0 and overwrite everything
                istr.Position = 0;
                // The input stream itself becomes the object's stream, so it must not be closed
                // afterwards. The cast relies on both callers passing a MemoryStream.
                m_MemoryStream = (MemoryStream)istr;
            }
            else if (_embedFormat == ImageType.BMP)
            {
                // BMP-route data is decoded to raw bytes: either 8-bit RGB color or an 8-bit gray
                // alpha plane.
                m_FilterType = enum_FilterType.Flate;
                _helper = new BMPHelper();
                if (disableTransParent)
                {
                    _parameters = _helper.LoadImageParameters(istr);
                }
                else
                {
                    if (transparentIObj == null)
                    {
                        // With no mask object supplied, the alpha plane is tried first. A null
                        // result means the source is not 32-bit ARGB or every pixel is fully
                        // opaque; the stream is then rewound and read again as color.
                        _parameters = ((BMPHelper)_helper).LoadAlphaImageParameters(istr);
                        if (_parameters == null)
                        {
                            istr.Position = 0;
                            _parameters = _helper.LoadImageParameters(istr);
                        }
                        else
                        {
                            // Here this object's data is the alpha plane itself, with a single
                            // gray component, rather than the image colors.
                            this.transparentImage = true;
                        }
                    }
                    else
                    {
                        // A mask object was supplied, so the colors are loaded and the alpha comes
                        // from the referenced object through SMask.
                        Dictionary["SMask"] = new ReferenceObject(transparentIObj);
                        _parameters = _helper.LoadImageParameters(istr);
                    }
                }
                // The new stream is emptied explicitly before the decoded bytes are written into
                // it.
                m_MemoryStream.SetLength(0);
                m_MemoryStream.Write(_parameters.data, 0, _parameters.data.Length);

                istr.Close();
                istr.Dispose();
            }
            else
            {
                // Reached only when _embedFormat is AUTO or a value outside the three handled
                // formats.
                throw new ErrUnrecognizedImageFormat("Not a recognized Image Format.");
            }
            //Universal Operations

            Dictionary["Width"] = _width = _parameters.width;
            // Width and Height are kept both in the dictionary and in the fields behind the public
            // Width and Height properties.
            Dictionary["Height"] = _height = _parameters.height;
            Dictionary["BitsPerComponent"] = _bpc = _parameters.bpc;

            // For GIF data the colorspace holds palette bytes, at least 6 of them (two RGB
            // entries), so the single-byte checks below do not apply and ColorSpace stays the
            // reference set above.
            _colorspace = _parameters.colorspace;
            if (_parameters.colorspace.Length == 1)
            {
                // A single byte is a component count. 1 means gray, 3 means RGB, and any other
                // count, such as 4, is treated as CMYK.
                if (_parameters.colorspace[0] == 1)
                {
                    //gray
                    Dictionary["ColorSpace"] = "/DeviceGray";
                }
                else if (_parameters.colorspace[0] == 3)
                {
                    //rgb
                    Dictionary["ColorSpace"] = "/DeviceRGB";
                }
                else
                {

                    //cmyk
                    Dictionary["ColorSpace"] = "/DeviceCMYK";
                   // A Decode entry is added only when none exists. Its eight numbers map each of
                   // the four components from 1 down to 0, inverting the stored CMYK values.
                   ArrayObject arr = (ArrayObject) Dictionary["Decode"];
                    if (arr == null)
                    {
                        Dictionary["Decode"] = arr = new ArrayObject(new Object[] { 1.0f, 0.0f, 1.0f, 0.0f, 1.0f, 0.0f, 1.0f, 0.0f });
                    }
                }
            }

            Dictionary["BitsPerComponent"] = _bpc = _parameters.bpc;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Reads and discards size bytes, looping because Read may return fewer bytes than
        /// requested. Returns at once when size is zero or negative.
        /// </summary>
        private static void skip(Stream istr, int size)
        {
            while (size > 0)
            {
                byte[] buffer = new byte[size];
                size -= istr.Read(buffer, 0, size);
            }
        }
        #endregion

        #region IImage Interface

        /// <summary>
        /// Interface design for Embedding Image
        /// </summary>
        public interface IImageHelper
        {   
            /// <summary>
            /// Load ImageData and convert to Parameter
            /// </summary>
            /// <param name="istr">Input stream</param>
            /// <returns>Parameter.</returns>
            ImageParameters LoadImageParameters(Stream istr);
        }

        #endregion
        #region JpegHelper
        /// <summary>
        /// Finds the JPEG frame header by walking the marker stream. It reads only sample
        /// precision, height, width and component count, since the compressed data is embedded
        /// as-is.
        /// </summary>
        internal class JpegHelper: IImageHelper
        {
            private static int NOT_A_MARKER = -1;
            private static int VALID_MARKER = 0;
            /// <summary>
            /// Frame header markers whose fields LoadImageParameters reads and accepts.
            /// </summary>
            private static int[] VALID_MARKERS = {0xC0, 0xC1, 0xC2};
            private static int UNSUPPORTED_MARKER = 1;
            /// <summary>
            /// Other frame header types. Meeting any of these makes LoadImageParameters throw.
            /// </summary>
            private static int[] UNSUPPORTED_MARKERS = {0xc3, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xcb, 0xcd, 0xce, 0xcf};
            private static int NOPARAM_MARKER = 2;
            /// <summary>
            /// Markers that carry no length field, so the scan simply continues past them.
            /// </summary>
            private static int[] NOPARAM_MARKERS = {0xD0, 0xD1, 0xD2, 0xD3, 0xD4, 0xD5, 0xD6, 0xD7, 0xD8, 0x01};

            private static int M_APP0 = 0xe0;
            private static int M_APPE = 0xee;
            private static byte[] JFIF_ID = {0x4A, 0x46, 0x49, 0x46, 0x00};

            /// <summary>
            /// Big-endian 16-bit read, high byte first, as used by JPEG segment lengths and frame
            /// dimensions.
            /// </summary>
            private int getShort(Stream istr)
            {
                return (istr.ReadByte() << 8) + istr.ReadByte();
            }

            /// <summary>
            /// Classifies a marker code by checking the valid, no-parameter and unsupported lists
            /// in that order, and returns NOT_A_MARKER for anything else.
            /// </summary>
            private int markerType(int marker)
            {
                for (int i = 0; i < VALID_MARKERS.Length; i++)
                {
                    if (marker == VALID_MARKERS[i])
                        return VALID_MARKER;
                }
                for (int i = 0; i < NOPARAM_MARKERS.Length; i++)
                {
                    if (marker == NOPARAM_MARKERS[i])
                        return NOPARAM_MARKER;
                }
                for (int i = 0; i < UNSUPPORTED_MARKERS.Length; i++)
                {
                    if (marker == UNSUPPORTED_MARKERS[i])
                        return UNSUPPORTED_MARKER;
                }
                return NOT_A_MARKER;
            }
            /// <summary>
            /// Reads byte by byte and ignores any byte that is not 0xFF. Bits per component is
            /// fixed at 8 because a precision other than 8 is rejected.
            /// </summary>
            public ImageParameters LoadImageParameters(Stream istr)
            {
                ImageParameters _parameters = new ImageParameters();
                bool firstPass = true;
                _parameters.type = ImageType.JPEG;
                _parameters.bpc = 8;
                while (true)
                {
                    if (istr.ReadByte() == 0xFF)
                    {
                        int marker = istr.ReadByte();
                        // Taken only while firstPass is still true, that is, before any other
                        // marker has gone through the handling below.
                        if (firstPass && marker == M_APP0)
                        {
                            firstPass = false;
                            int len = getShort(istr);
                            // Segment lengths include their own two length bytes, which is why
                            // every skip subtracts 2.
                            if (len < 16)
                            {
                                skip(istr, len - 2);
                                continue;
                            }
                            byte[] bcomp = new byte[JFIF_ID.Length];
                            // The identifier is compared byte for byte with JFIF_ID. A mismatch
                            // skips the rest of the segment.
                            if (istr.Read(bcomp, 0, bcomp.Length) != bcomp.Length)
                                throw new ErrUnrecognizedImageFormat("Corrupted JFIF marker.");
                            bool found = true;
                            for (int k = 0; k < bcomp.Length; ++k)
                            {
                                if (bcomp[k] != JFIF_ID[k])
                                {
                                    found = false;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                skip(istr, len - 2 - bcomp.Length);
                                continue;
                            }
                            // Seven bytes of fields are read and discarded here (2 skipped, 1
                            // byte, then two shorts), matching the 7 subtracted in the final skip.
                            skip(istr, 2);
                            istr.ReadByte();
                            getShort(istr);
                            getShort(istr);
                            skip(istr, len - 2 - bcomp.Length - 7);
                            continue;
                        }
                        // The APP14 payload (len minus 2 bytes) is read into a buffer len bytes
                        // long. The length check is therefore on len: len of 13 or more. Example:
                        // len 14 reads 12 bytes and passes the check.
                        if (marker == M_APPE)
                        {
                            int len = getShort(istr);
                            byte[] byteAppe = new byte[len];
                            for (int k = 0; k < len - 2; k++)
                            {
                                byteAppe[k] = (byte)istr.ReadByte();
                            }
                            if (byteAppe.Length > 12)
                            {
                                string appe = Encoding.ASCII.GetString(byteAppe, 0, 5);
                                // A payload starting with "adobe" in any letter case leads to a
                                // forward search for a frame header. Any other APP14 payload of
                                // this size is rejected.
                                if (appe.ToLower() == "adobe")
                                {
                                    //jumping  to check for a valid jpeg
                                    while (true)
                                    {
                                        // Each pass reads one byte and, if it is 0xFF, takes the
                                        // next byte as the marker. A frame marker breaks out with
                                        // marker set, so the frame header is read by the code just
                                        // below. Anything else is skipped as a length-prefixed
                                        // segment.
                                        if (istr.ReadByte() == 0xFF)
                                        {
                                            marker = istr.ReadByte();
                                        }
                                        if (markerType(marker) == VALID_MARKER)
                                        {
                                            firstPass = false;
                                            break;
                                        }
                                        skip(istr, getShort(istr) - 2);
                                    }
                                }
                                else
                                {
                                    throw new ErrUnrecognizedImageFormat("Not a supported Jpeg File.");
                                }
                            }
                        }
                        // From here on the APP0 branch is never taken again.
                        firstPass = false;
                        int markertype = markerType(marker);
                        if (markertype == VALID_MARKER)
                        {
                            // Skips the frame header's length field. The precision byte that
                            // follows must be 8.
                            skip(istr, 2);
                            if (istr.ReadByte() != 8)
                            {
                                throw new ErrUnrecognizedImageFormat("Must have 8 bits per component.");
                            }
                            // The frame header stores height before width.
                            _parameters.height = getShort(istr);
                            _parameters.width = getShort(istr);
                            // A single component count, which UpdateImageData maps to gray, RGB or
                            // CMYK.
                            _parameters.colorspace = new byte[1];
                            _parameters.colorspace[0] = (byte)istr.ReadByte();
                            break;
                        }
                        if (markertype == NOPARAM_MARKER)
                        {
                            continue;
                        }
                        if (markertype == UNSUPPORTED_MARKER)
                        {
                            throw new ErrUnrecognizedImageFormat("Unsupported JPEG marker: " + marker.ToString());
                        }

                        // Any other marker is treated as a length-prefixed segment and skipped
                        // whole.
                        skip(istr, getShort(istr) - 2);
                    }
                }
                // No pixel data is returned because the JPEG stream itself is embedded.
                _parameters.data = null;
                return _parameters;
            }
        }
        #endregion
        #region BMPHelper
        /// <summary>
        /// Decodes an image through a GDI+ Bitmap into tightly packed rows of 3 bytes per pixel in
        /// R, G, B order, top row first, with no row padding. The helper keeps one _parameters
        /// instance, and UpdateImageData creates a new helper for each call.
        /// </summary>
        internal class BMPHelper: IImageHelper
        {
            private ImageParameters _parameters = new ImageParameters();
            
            public ImageParameters LoadImageParameters(Stream istr)
            {
                Bitmap image = new Bitmap(istr);
                int w = image.Width;
                int h = image.Height;
                byte[] buffer = new byte[w * h * 3];
                // A 32-bit ARGB row is w*4 bytes, already a multiple of 4, so the locked rows are
                // contiguous and w*h*4 bytes cover the whole image.
                if (image.PixelFormat.Equals(PixelFormat.Format32bppArgb))
                {
                    BitmapData bmpData = image.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    Byte[] bytes = new Byte[w * h * 4];
                    System.Runtime.InteropServices.Marshal.Copy(bmpData.Scan0, bytes, 0, bytes.Length);
                    image.UnlockBits(bmpData);
                    image.Dispose();
                    image = null;

                    for (int j = 0; j < h; j++)
                    {
                        for (int k = 0; k < w; k++)
                        {
                            // GDI+ keeps 32-bit pixels in memory as B, G, R, A, so bytes 0 and 2
                            // swap places and alpha is dropped. Example: memory bytes 10,20,30,255
                            // become RGB 30,20,10.
                            buffer[(j * w + k) * 3 + 2] = bytes[(j * w + k) * 4];
                            buffer[(j * w + k) * 3 + 1] = bytes[(j * w + k) * 4 + 1];
                            buffer[(j * w + k) * 3] = bytes[(j * w + k) * 4 + 2];
                        }
                    }
                    bytes = null;
                }
                else
                {
                    // Any other pixel format is first drawn onto a 24-bit RGB bitmap of the same
                    // size, so the copy below only has to handle one layout.
                    if (!image.PixelFormat.Equals(PixelFormat.Format24bppRgb))
                    {
                        Image newD = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb);
                        using (Graphics g = Graphics.FromImage(newD))
                        {
                            g.PageUnit = GraphicsUnit.Pixel;
                            g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height));
                        }
                        image.Dispose();
                        image = null;
                        image = (Bitmap)newD;
                    }
                    
                    BitmapData bmpData = image.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                    // 24-bit rows are padded to a multiple of 4 bytes. Example: w=5 gives 15 + (4
                    // - 15 % 4) % 4 = 16; w=4 gives 12 with no padding.
                    int stride = w * 3 + (4 - (w * 3) % 4) % 4;
                    byte[] bytes = new byte[stride * h];
                    System.Runtime.InteropServices.Marshal.Copy(bmpData.Scan0, bytes, 0, bytes.Length);
                    image.UnlockBits(bmpData);

                    image.Dispose();
                    image = null;
                    for (int i = 0; i < h; i++)
                    {
                        for (int j = 0; j < w; j++)
                        {
                            // Each row is read from its padded offset i*stride, and B and R are
                            // swapped as in the 32-bit branch, so the padding bytes never reach
                            // buffer.
                            buffer[(i * w + j) * 3 + 2] = bytes[i * stride + 3 * j];
                            buffer[(i * w + j) * 3 + 1] = bytes[i * stride + 3 * j + 1];
                            buffer[(i * w + j) * 3] = bytes[i * stride + 3 * j + 2];
                        }
                    }
                    bytes = null;
                }
                _parameters.width = w;
                _parameters.height = h;
                // Three components at 8 bits each, which UpdateImageData writes as DeviceRGB.
                _parameters.colorspace = new byte[] { 3 };
                _parameters.bpc = 8;
                _parameters.data = buffer;
                return _parameters;
            }

            /// <summary>
            /// Extracts the alpha byte (offset 3 of each 32-bit ARGB pixel) into a w*h gray plane.
            /// It returns null when the source is not 32-bit ARGB or when every pixel has alpha
            /// 255, which tells UpdateImageData to load colors instead.
            /// </summary>
            public ImageParameters LoadAlphaImageParameters(Stream istr)
            {
                Bitmap image = new Bitmap(istr);
                int w = image.Width;
                int h = image.Height;
                Byte[] alpha = null;
                Boolean alphaCheck = false;
                if (image.PixelFormat.Equals(PixelFormat.Format32bppArgb))
                {
                    BitmapData bmpData = image.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    Byte[] bytes = new Byte[w * h * 4];
                    alpha = new byte[w * h];
                    System.Runtime.InteropServices.Marshal.Copy(bmpData.Scan0, bytes, 0, bytes.Length);
                    image.UnlockBits(bmpData);
                    image.Dispose();
                    image = null;

                    for (int j = 0; j < h; j++)
                    {
                        for (int k = 0; k < w; k++)
                        {
                            alpha[j * w + k] = bytes[(j * w + k) * 4 + 3];
                            // alphaCheck becomes true as soon as one pixel has alpha below 255,
                            // and stays true from then on.
                            alphaCheck |= (((bytes[(j * w + k) * 4 + 3] == 255) ? false : true));
                        }
                    }
                    bytes = null;
                    if(alphaCheck == false)
                    {
                        alpha = null;
                        return null;
                    }

                    if (alpha != null)
                    {
                        _parameters.width = w;
                        _parameters.height = h;
                        // One component at 8 bits, which UpdateImageData writes as DeviceGray, so
                        // the stored object is a gray image of alpha values.
                        _parameters.colorspace = new byte[] { 1 };
                        _parameters.bpc = 8;
                        _parameters.data = alpha;
                        
                        return _parameters;
                    }
                }
                else
                {
                    image.Dispose();
                    image = null;
                }
                
                return null;
            }

            private byte[] GetColorData(Stream istr, int w, int h)
            {
                byte[] buffer = new byte[w * h * 3];

                int position = 0;
                int rows = 3 * w;
                int adjustBlank = (4 - (w * 3) % 4) % 4;
                int pointer = 0;
                int count = 0;
                int skipSignal = 0;
                istr.Seek(0, System.IO.SeekOrigin.Begin);
                istr.Seek(10, System.IO.SeekOrigin.Begin);

                uint offsetBits = ReadUSInt(istr);

                byte[] picByte = new byte[w * h * 3 + adjustBlank * h];

                istr.Seek(0, System.IO.SeekOrigin.Begin);
                istr.Seek(offsetBits, System.IO.SeekOrigin.Begin);//Skip the header
                istr.Read(picByte, 0, (int)(istr.Length - offsetBits));
                pointer = (int)(istr.Length - offsetBits - 1);
                do
                {
                    
                    if (position % (w * 3) == 0)
                    {//Skip the blank
                        pointer -= adjustBlank;
                        skipSignal++;
                    }
                    if(pointer < 0)
                        break;

                    if (position % rows == 0)
                    {//We add 1 in row because we don't test position = 0 
                        count++;
                    }

                    //3 color return line
                    buffer[(count * rows - 1) - position % rows] = picByte[pointer-2];
                    position++;
                    buffer[(count * rows - 1) - position % rows] = picByte[pointer-1];
                    position++;
                    buffer[(count * rows - 1) - position % rows] = picByte[pointer];
                    position++;
                    pointer -= 3;
                    
                } while (pointer >= 0);

                return buffer;
            }

            private uint ReadUSInt(Stream istr)
            {
                
                byte b1 = (byte)istr.ReadByte();
                byte b2 = (byte)istr.ReadByte();
                byte b3 = (byte)istr.ReadByte();
                byte b4 = (byte)istr.ReadByte();
                return (((uint)b4 << 24) | ((uint)b3 << 16) |((uint)b2 << 8) | (uint)b1);
            }
        }
        #endregion
        #region GifHelper
        /// <summary>
        /// Reads the GIF header, logical screen descriptor and global color table, then walks the
        /// blocks until the trailer, LZW-decoding image data into packed palette indices. Its
        /// fields carry state between these steps, so each parse needs a fresh helper, as
        /// UpdateImageData provides.
        /// </summary>
        internal class GifHelper: IImageHelper
        {
            #region Members

            private ImageParameters _parameters = new ImageParameters();

            private int _bgIndex;
            
            /// <summary>
            /// Set from the packed fields of the logical screen descriptor and the image
            /// descriptor.
            /// </summary>
            private bool _gctFlag;
            private bool _lctFlag;
            private int _lctSize;
            /// <summary>
            /// Bits per entry of the global color table: the low three bits of the packed byte plus
            /// one, giving 1 to 8.
            /// </summary>
            private int _gbpc;

            private int _pixelAspect;
            #endregion
            #region LZW stuff
            /// <summary>
            /// Limit of the LZW string table: 4096 entries, the number a 12-bit code can address.
            /// </summary>
            protected static readonly int MaxStackSize = 4096;
            /// <summary>
            /// Holds one data sub-block. A sub-block's length byte is at most 255, so 256 bytes
            /// always suffice.
            /// </summary>
            protected byte[] block = new byte[256];

            private bool _interlace;


            /// <summary>
            /// Decoded palette indices, filled by SetPixel and returned as the image data.
            /// </summary>
            protected byte[] m_out;
            protected byte[] m_globalTable;
            #endregion

            #region Methods

            /// <summary>
            /// ReadHeader must run first because it sets _gbpc and the global table, which
            /// ReadImage falls back on.
            /// </summary>
            public ImageParameters LoadImageParameters(Stream istr)
            {
                _parameters.type = ImageType.GIF;
                ReadHeader(istr);
                ReadContent(istr);
                return _parameters;
            }
            #region read gif frames
            /// <summary>
            /// Reads the six-byte signature and version, accepting anything that starts with
            /// "GIF8".
            /// </summary>
            protected void ReadHeader(Stream istr)
            {
                String id = "";
                for (int i = 0; i < 6; ++i)
                    id += (char)istr.ReadByte();
                if (!id.StartsWith("GIF8"))
                    throw new ErrUnrecognizedImageFormat("Gif signature nor found.");

                ReadLSD(istr);

                if (_gctFlag)
                {
                    m_globalTable = ReadColorTable(istr, _gbpc);
                }
            }
            /**
            * Reads Logical Screen Descriptor
            */
            protected void ReadLSD(Stream istr)
            {
                // logical screen size
                GetShort(istr);
                GetShort(istr);
                // packed fields
                int packed = istr.ReadByte();
                // The top bit flags a global table and the low three bits give its size. Example:
                // packed 0xF7 sets the flag, makes _gbpc 8 and gives a 256-entry table.
                _gctFlag = (packed & 0x80) != 0; // 1   : global color table flag
                _gbpc = (packed & 7) + 1;
                _bgIndex = istr.ReadByte();
                _pixelAspect = istr.ReadByte();
            }
            /// <summary>
            /// Dispatches on each block introducer. Any other byte, including the 0x3B trailer or
            /// -1 at end of stream, ends the loop. Each image block overwrites _parameters, so the
            /// last image read is the one returned.
            /// </summary>
            protected void ReadContent(Stream istr)
            {
                bool done = false;

                while (!done)
                {
                    int code = istr.ReadByte();
                    switch (code)
                    {

                        case 0x2c:     // Image separator
                            ReadImage(istr);
                            break;
                        case 0x21: // extended block
                            {

                                code = istr.ReadByte();

                                switch (code)
                                {
                                    // The graphic control extension is the only extension whose
                                    // content is used, for the transparent index.
                                    case 0xf9:
                                        ReadGraphicControlExt(istr);
                                        break;
                                    // An application extension: its first sub-block is read, then
                                    // the rest are skipped.
                                    case 0xff:
                                        ReadBlock(istr);
                                        Skip(istr);
                                        break;
                                    default:

                                        Skip(istr);
                                        break;
                                }
                                break;
                            }
                        default:
                            done = true;
                            break;
                    }
                }
            }
            /**
             * Reads an image descriptor (separator already read)
             */

            protected void ReadImage(Stream istr)
            {
                // image position
                GetShort(istr); // left;
                // The image position is read and discarded; only the size is kept.
                GetShort(istr); // top;
                // image size
                _parameters.width = GetShort(istr);
                _parameters.height = GetShort(istr);

                // packed fields
                int packed = istr.ReadByte();
                // The local table flag decides below whether this image uses its own palette or
                // the global one.
                _lctFlag = (packed & 0x80) != 0; // 1 : local color table  1 bit
                // Interlaced images store rows in four passes, which DecodeGifData undoes when
                // placing pixels.
                _interlace = (packed & 0x40) != 0;   // 2 : interlace flag    1 bit
                // 3 : sort flag         1 bit
                // 4-5 : reserved        2 bits
                _lctSize = 2 << (packed & 7);     // 6-8 : local color table size
                // Bits per pixel starts from the global table size, rounded by newBpc to 1, 2, 4
                // or 8.
                _parameters.bpc = newBpc(_gbpc);

                if (_lctFlag)
                {
                    // A local table overrides the global palette and its size overrides bpc.
                    _parameters.colorspace = ReadColorTable(istr, (packed & 7) + 1);
                    _parameters.bpc = newBpc((packed & 7) + 1);
                }
                else
                {
                    // Without a local table the image uses the global table read in ReadHeader.
                    _parameters.colorspace = m_globalTable; 
                }
                
                // A true result means the data ran out at a zero-length or missing sub-block
                // before all pixels were decoded; Skip then drains any remaining sub-blocks.
                if (!DecodeGifData(istr))
                {
                    Skip(istr);
                }
                _parameters.data = m_out;
            }
            /// <summary>
            /// At 8 bits each pixel owns one byte at x + width*y. Smaller depths pack 8/bpc pixels
            /// per byte, leftmost pixel in the high bits, ORed into the zero-filled buffer.
            /// Example: bpc=2, x=5 goes to byte y*stride+1 at shift 8-2*1-2=4, so bits 4 and 5.
            /// </summary>
            protected void SetPixel(int m_line_stride, int x, int y, int v)
            {
                if (_parameters.bpc == 8)
                {
                    int pos = x + (int)_parameters.width * y;
                    m_out[pos] = (byte)v;
                }
                else
                {
                    int pos = m_line_stride * y + x / (8 / (_parameters.bpc));
                    int pixel = v << (8 - (_parameters.bpc * (x % (8 / _parameters.bpc))) - _parameters.bpc);
                    m_out[pos] |= (byte)pixel;
                }
            }
            /// <summary>
            /// Decodes GIF LZW codes, read least significant bit first from the data sub-blocks,
            /// and writes one palette index per pixel through SetPixel. It stops after width*height
            /// pixels, at the end code, at an out-of-range code or when the data runs out.
            /// </summary>
            protected bool DecodeGifData(Stream istr)
            {
                int NullCode = -1;
                int npix = (int)_parameters.width * (int)_parameters.height;
                int available, clear, code_mask, code_size, end_of_information, in_code, old_code, bits, code, count, i, datum, data_size, first, top, bi;
                bool gotException = false;
                int m_width = (int)_parameters.width;
                short[] prefix = null;
                byte[] suffix = null;
                byte[] pixelStack = null;
                // Rows are rounded up to whole bytes. Example: width 5 at bpc 2 gives (10+7)/8 = 2
                // bytes.
                int m_line_stride = (m_width * _parameters.bpc + 7) / 8;
                // The new array starts zero-filled, which SetPixel relies on because it ORs bits
                // in.
                m_out = new byte[(int)( m_line_stride * _parameters.height)];
                int pass = 1;
                // The first interlace pass writes every 8th row starting at row 0.
                int inc = _interlace ? 8 : 1;
                int iline = 0;
                int ipx = 0;

                if (prefix == null)
                    prefix = new short[MaxStackSize];
                if (suffix == null)
                    suffix = new byte[MaxStackSize];
                if (pixelStack == null)
                    pixelStack = new byte[MaxStackSize + 1];

                // Minimum code size byte. Example: 2 gives clear=4, end=5, first free code 6, code
                // size 3 and mask 7.
                data_size = istr.ReadByte();
                clear = 1 << data_size;
                end_of_information = clear + 1;
                available = clear + 2;
                old_code = NullCode;
                code_size = data_size + 1;
                code_mask = (1 << code_size) - 1;
                // Codes below clear stand for single pixels: an empty prefix and the code itself
                // as the pixel.
                for (code = 0; code < clear; code++)
                {
                    prefix[code] = 0;
                    suffix[code] = (byte)code;
                }
                datum = bits = count = first = top = bi = 0;
                for (i = 0; i < npix; )
                {
                    // Only when the pixel stack is empty is a new code needed; otherwise the next
                    // stacked pixel is written below.
                    if (top == 0)
                    {
                        // Bytes are shifted in above the bits already held until a full code is
                        // available.
                        if (bits < code_size)
                        {
                            if (count == 0)
                            {
                                count = ReadBlock(istr);// Read a block of code		
                                // A missing or zero-length sub-block ends decoding early and is
                                // reported through the return value.
                                if (count <= 0)
                                {
                                    gotException = true;
                                    break;
                                }
                                bi = 0;
                            }
                            datum += ((int)block[bi]) << bits;
                            bits += 8;
                            bi++;
                            count--;
                            continue;
                        }
                        code = datum & code_mask;
                        datum >>= code_size;
                        bits -= code_size;

                        // A code beyond the next free table entry, or the end code, stops
                        // decoding.
                        if ((code > available) || (code == end_of_information))
                            break;

                        // A clear code resets the code size and table, and makes the next code be
                        // treated as a first code.
                        if (code == clear)
                        {
                            code_size = data_size + 1;
                            code_mask = (1 << code_size) - 1;
                            available = clear + 2;
                            old_code = NullCode;
                            continue;
                        }
                        // The first code after a reset is a single pixel, output directly without
                        // adding a table entry.
                        if (old_code == NullCode)
                        {
                            pixelStack[top++] = suffix[code];
                            old_code = code;
                            first = code;
                            continue;
                        }

                        in_code = code;
                        // A code equal to the next free entry refers to the string being defined:
                        // the previous string plus that string's first pixel.
                        if (code == available)
                        {
                            pixelStack[top++] = (byte)first;
                            code = old_code;
                        }

                        // Walks the prefix chain, pushing pixels in reverse so that they pop off
                        // the stack in image order.
                        while (code > clear)
                        {
                            pixelStack[top++] = suffix[code];
                            code = prefix[code];
                        }
                        first = ((int)suffix[code]) & 0xff;

                        // Add a new string to the string table

                        if (available >= MaxStackSize)
                            break;

                        // The new table entry is the previous code's string followed by the first
                        // pixel of the current one.
                        pixelStack[top++] = (byte)first;
                        prefix[available] = (short)old_code;
                        suffix[available] = (byte)first;
                        available++;
                        // When the next free code reaches a power of two, codes grow by one bit,
                        // up to 12 bits. Example: with size 3 and mask 7, available 8 gives size 4
                        // and mask 7+8=15.
                        if (((available & code_mask) == 0) && (available < MaxStackSize))
                        {
                            code_size++;
                            code_mask += available;
                        }
                        old_code = in_code;
                    }
                    // Exactly one pixel is popped and written per pixel counted.
                    top--;
                    ++i;
                    SetPixel(m_line_stride, ipx++, iline, pixelStack[top]);
                    // At the end of a row the column resets and the row advances by the pass
                    // increment.
                    if (ipx >= (int)this._parameters.width)
                    {
                        ipx = 0;
                        iline += inc;
                        if (iline >= this._parameters.height)
                        {
                            if (_interlace)
                            {
                                // Pass 2 starts at row 4 (step 8), pass 3 at row 2 (step 4), pass
                                // 4 at row 1 (step 2). The loop skips passes whose start row lies
                                // past the image. Example: height 3 writes row 0, skips pass 2
                                // (row 4), writes row 2, then row 1.
                                do
                                {
                                    pass++;
                                    switch (pass)
                                    {
                                        case 2:
                                            iline = 4;
                                            break;
                                        case 3:
                                            iline = 2;
                                            inc = 4;
                                            break;
                                        case 4:
                                            iline = 1;
                                            inc = 2;
                                            break;
                                        default:
                                            // After the last pass every further pixel lands on the
                                            // last row with no advance, so writes stay inside
                                            // m_out.
                                            iline = (int)this._parameters.height - 1;
                                            inc = 0;
                                            break;
                                    }
                                } while (iline >= this._parameters.height);
                            }
                            else
                            {
                                // A non-interlaced image that reaches the bottom is pinned to the
                                // last row in the same way.
                                iline = (int)this._parameters.height - 1;
                                inc = 0;
                            }
                        }
                    }
                }
                // True only when the sub-block data ran out before decoding finished.
                return gotException;
            }
            /// <summary>
            /// Reads a fixed layout: size byte, packed byte, 16-bit delay, transparent index and
            /// terminator byte.
            /// </summary>
            protected void ReadGraphicControlExt(Stream istr)
            {
                istr.ReadByte(); // block size
                int packed = istr.ReadByte(); // packed fields
                GetShort(istr);    // delay time
                int index = istr.ReadByte(); // transparent color index
                // Bit 0 of the packed byte marks the index as valid. Without it TransparentIndex
                // stays -1 and UpdateImageData adds no Mask. A later extension with the bit set
                // replaces an earlier index.
                if ((packed & 1) != 0)  // transparent color flag
                    _parameters.TransparentIndex = index;
                istr.ReadByte(); // block terminator
            }
            #endregion
            #region LZW stuff
            /// <summary>
            /// Reads one sub-block into block: a length byte, then that many bytes. A terminator
            /// (0) or end of stream (-1) returns 0, and a stream ending mid-block returns the count
            /// actually read.
            /// </summary>
            protected int ReadBlock(Stream istr)
            {
                int i, count;
                count = istr.ReadByte();

                if (count <= 0)
                {
                    count = 0;
                    return count;
                }

                for (i = 0; i < count; i++)
                {
                    int b = istr.ReadByte();
                    if (b < 0)
                    {
                        count = i;
                        return count;
                    }
                    block[i] = (byte)b;
                }
                return count;
            }

            /// <summary>
            /// Consumes sub-blocks until a terminator or the end of the stream.
            /// </summary>
            protected void Skip(Stream istr)
            {
                int blockSize;

                do
                {
                    blockSize = ReadBlock(istr);
                }
                while (blockSize > 0);
            }
            #endregion
            /// <summary>
            /// Reads 2^bpc RGB entries, but sizes the array for 2^newBpc(bpc) entries, leaving the
            /// extra entries zero. Example: bpc 3 reads 24 bytes into a 48-byte array for 16
            /// entries.
            /// </summary>
            protected byte[] ReadColorTable(Stream istr, int bpc)
            {
                int size = 1 << bpc;
                int tableLength = size * 3;
                bpc = newBpc(bpc);
                int palSize = 1 << bpc;
                byte[] inp = new byte[palSize * 3];
                istr.Read(inp, 0, tableLength);
                return inp;
            }
            /// <summary>
            /// PDF indexed images accept 1, 2, 4 or 8 bits per component, so 3 rounds up to 4 and
            /// anything above 4 becomes 8.
            /// </summary>
            protected static int newBpc(int bpc)
            {
                switch (bpc)
                {
                    case 1:
                    case 2:
                    case 4:
                        return bpc;
                    case 3:
                        return 4;
                    default:
                        return 8;
                }
            }
            /// <summary>
            /// Little-endian 16-bit read, low byte first, as GIF stores its sizes. This is the
            /// opposite order from JpegHelper.getShort.
            /// </summary>
            private static int GetShort(Stream istr)
            {
                return istr.ReadByte() | (istr.ReadByte() << 8);
            }

            #endregion
        }
        #endregion

        /// <summary>
        /// type for holding Image Parameters
        /// </summary>
        public class ImageParameters
        {
            /// <summary>
            /// Image width
            /// </summary>
            public float width;
            /// <summary>
            /// Image height
            /// </summary>
            public float height;
            /// <summary>
            /// Colorspace of image:  one of 1, 3, or 4
            /// </summary>
            public byte[] colorspace;
            /// <summary>
            /// Bits Per Component of Image
            /// </summary>
            public int bpc;
            /// <summary>
            /// Original Image Type
            /// </summary>
            public ImageType type;
            /// <summary>
            /// if it is a gif, this will hold 
            /// the transparent color index
            /// </summary>
            public int TransparentIndex = -1;
            /// <summary>
            /// Actual Length of Image stream
            /// </summary>
            public int streamLength;
            /// <summary>
            /// data stream
            /// </summary>
            public byte[] data;
        }
    }
}
