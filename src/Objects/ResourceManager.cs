/*
 * Shared store for the fonts, images and tiling patterns of the whole document, so each resource
 * is created once and referenced by many pages. Images are looked up first in buckets keyed by the
 * image's upperHash, then by scanning every stored image, before a new ImageObject is built;
 * patterns obtain their images through the same lookup. Fonts are built in their own collections
 * and moved into the document's objects only when a page first uses them. SetFontFiles builds the
 * map from linked font names to font files, from given pairs and from the registry.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using System.Text;
using System.Drawing.Imaging;
using Microsoft.Win32;

namespace JalvoRia.PDF.Objects
{
    /// <summary>
    /// プリンタで使用されているリソース（フォント、画像等）のリストを管理
    /// </summary>
    public class ResourceManager : IDisposable
    {
        #region 定数

        // image name
        private const string IMAGE_NAME_STR = "Img";

        #endregion

        #region フィールド

        /// <summary>
        /// 埋め込むフォント
        /// </summary>
        protected Hashtable m_EmbedFonts;
        /// <summary>
        /// フォント情報（キー：フォント名)
        /// </summary>
        protected Hashtable m_Fonts;
        /// <summary>
        /// フォント情報（キー：フォント名)
        /// </summary>
        protected Hashtable m_FontsUnuse;
        /// <summary>
        /// 画像
        /// </summary>
        protected Hashtable m_Images;
        /// <summary>
        /// パターン
        /// </summary>
        protected Hashtable m_PatternBrushes;
        /// <summary>
        /// オブジェクト
        /// </summary>
        protected PDFObjectCollection m_Objects;
        
        /// <summary>
        /// Embed format given to new images, and also the filter GetImageObject applies when
        /// reusing existing ones.
        /// </summary>
        protected ImageObject.ImageType imageType;
        /// <summary>
        /// Passed to every new ImageObject; its effect is decided inside that class.
        /// </summary>
        protected bool disableTransParent;
        /// <summary>
        /// Non-transparent images grouped by ImageBinary.upperHash, so full binary comparisons run
        /// only within one bucket.
        /// </summary>
        protected Dictionary<long, List<ImageObject>> imageItems;
        #endregion

        #region コンストラクタ
        
        internal ResourceManager(PDFObjectCollection objs)
        {
            this.m_Objects = objs;
            this.m_Fonts = new Hashtable();
            this.m_FontsUnuse = new Hashtable();
            this.m_Images = new Hashtable();
            this.m_PatternBrushes = new Hashtable();
            // Called with null, so the font-file map is filled from the registry alone.
            this.SetFontFiles(null);
            imageItems = new Dictionary<long, List<ImageObject>>();
        }
        #endregion

        #region プロパティー

        public ImageObject.ImageType ImageType
        {
            get
            {
                return imageType;
            }
            set
            {
                imageType = value;
            }
        }

        public bool DisableTransparent
        {
            get
            {
                return disableTransParent;
            }
            set
            {
                disableTransParent = value;
            }
        }
        #endregion
        #region IDisposable Member

        public void Dispose()
        {
            // Only fonts are disposed here; the image lists are emptied, but the ImageObjects
            // remain in m_Images and in the object collection.
            foreach (FontObject font in m_Fonts.Values)
            {
                font.Dispose();
            }
            foreach (List<ImageObject> imageList in this.imageItems.Values)
            {
                imageList.Clear();
            }
            imageItems.Clear();
        }

        #endregion

        #region 内部メソッド

        internal bool IsEmbed(string fontName)
        {
            // With no embed list nothing is embedded; an empty list, set through "*", embeds every
            // font; otherwise only the listed names are embedded.
            bool result = this.m_EmbedFonts != null;
            if (result)
            {
                result = ((this.m_EmbedFonts.Count == 0) || this.m_EmbedFonts.Contains(fontName));
            }
            return result;
        }
        /// <summary>
        /// フォントのオブジェクトを取得（フォントオブジェクトがなければ、生成)
        /// </summary>
        /// <param name="fontName">フォント名取得</param>
        /// <param name="embed">埋め込む場合：true</param>
        /// <returns>フォントオブジェクト</returns>
        internal FontObject GetFontObject(string fontName, bool embed, FontObject parentFont)
        {
            if (!embed)
            {
                // A request with embed false is still upgraded when the embed list covers the
                // name, so the cache key reflects the final choice.
                embed = IsEmbed(fontName);
            }
            // The key joins name and flag, e.g. "X,Bold:True", so embedded and non-embedded copies
            // of one font are cached separately.
            FontObject font = (FontObject)m_Fonts[fontName + ":" + embed];
            if (font == null)
            {
                // Each new font gets its own collection, parked in m_FontsUnuse; UseFontObject
                // later moves it into the document, so fonts that are never used stay out of it.
                PDFObjectCollection objs = new PDFObjectCollection();
                objs.Version = this.m_Objects.Version;
                // The font number is one more than the count of fonts cached so far, so the first
                // font is 1.
                font = new FontObject(m_Fonts.Count + 1, fontName, objs, embed, parentFont, m_FontFiles);
                objs.Add(font);
                m_Fonts.Add(fontName + ":" + embed, font);
                m_FontsUnuse.Add(fontName + ":" + embed, objs);
            }
            return font;
        }
        internal FontObject GetFontObject(string fontName, bool embed)
        {
            return this.GetFontObject(fontName, embed, null);
        }
        /// <summary>
        /// 画像のオブジェクトを取得（なければ、生成)
        /// </summary>
        /// <param name="image">画像取得</param>
        /// <returns>画像オブジェクト</returns>
        public ImageObject GetImageObject(ImageBinary image)
        {
            if (imageItems.ContainsKey(image.upperHash) == true)
            {
                foreach (ImageObject iobj in imageItems[image.upperHash])
                {
                    // In AUTO mode only images created with an AUTO setting are reused; in any
                    // other mode the image's embed format must equal the current one.
                    if (imageType == ImageObject.ImageType.AUTO)
                    {
                        if (iobj.SettingFormat != ImageObject.ImageType.AUTO)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (imageType != iobj.EmbedFormat)
                        {
                            continue;
                        }
                    }
                    // Candidates that share a hash are confirmed by comparing the full binaries.
                    if (ImageBinary.Equals(iobj._baseImage, image))
                    {
                        return iobj;
                    }
                }
            }
            // Fallback scan over every stored image, reusing a match only when it is not
            // transparent.
            if (m_Images.Count > 0)
            {
                System.Collections.IDictionaryEnumerator ide = m_Images.GetEnumerator();
                while (ide.MoveNext())
                {
                    if (ide.Value.Equals(image))
                    {
                        if (!((ImageObject)ide.Value).TransparentImage)
                        {
                            return (ImageObject)ide.Value;
                        }
                    }
                }
            }
            // A transparent result triggers a second ImageObject built with the first passed in,
            // and that second object is the one returned.
            ImageObject returnobj = AddImageResource(image, null);
            if (returnobj.TransparentImage)
            {
                returnobj = AddImageResource(image, returnobj);
            }
            return returnobj;
        }

        internal ImageObject AddImageResource(ImageBinary image, ImageObject transparentIObj)
        {
            ImageObject img = new ImageObject(image, m_Objects,
                this.disableTransParent, transparentIObj);
            // Recording the current format here is what later GetImageObject calls compare
            // against.
            img.EmbedFormat = imageType;
            m_Objects.Add(img);
            // The name is built after the object joins the collection, from its number, e.g.
            // number 12 gives "Img12".
            img.Name = ResourceManager.IMAGE_NAME_STR + img.Number.ToString();
            img.Dictionary["Name"] = "/" + img.Name;
            this.m_Images[img.Number] = img;
            // Transparent images are kept out of the hash buckets, so only the fallback scan sees
            // them, and that scan skips them.
            if (!img.TransparentImage)
            {
                if (!this.imageItems.ContainsKey(image.upperHash))
                {
                    this.imageItems.Add(image.upperHash, new List<ImageObject>());
                }
                this.imageItems[image.upperHash].Add(img);
            }
            return img;
        }

        /// <summary>
        /// パターンのブラシを取得（なければ、生成)
        /// </summary>
        /// <param name="brush">ブラシ</param>
        /// <returns>ブラジ</returns>
        internal PatternObject GetPatternObject(TextureBrush brush, short dpi)
        {
            // Reuse relies on PatternObject.Equals, which compares its stored brush with the given
            // brush.
            if (m_PatternBrushes.Count > 0)
            {
                System.Collections.IDictionaryEnumerator ide = m_PatternBrushes.GetEnumerator();
                while (ide.MoveNext())
                {
                    if (ide.Value.Equals(brush))
                    {
                        return (PatternObject)ide.Value;
                    }

                }
            }
            return AddPatternBrush(brush,dpi);
        }

        internal PatternObject AddPatternBrush(TextureBrush brush,short dpi)
        {
            ImageObject imgObj;
            ImageBinary bi = new ImageBinary(brush.Image);
            // The brush image is always looked up in AUTO mode, so pattern images do not depend on
            // the current setting; the previous mode is restored right after.
            var oldImageTypes=this.imageType;
            this.imageType = ImageObject.ImageType.AUTO;
            imgObj = GetImageObject(bi);
            this.imageType=oldImageTypes;            
            PatternObject pattern = new PatternObject(brush, imgObj,dpi);
            m_Objects.Add(pattern);
            // Patterns are named "PTN" plus the object number and cached under that name.
            pattern.Name = "PTN" + pattern.Number.ToString();
            this.m_PatternBrushes[ pattern.Name] = pattern;
            return pattern;
        }

        internal void UseFontObject(FontObject font)
        {
            // Only the first use of a font moves its parked objects into the document and removes
            // the entry, so later uses from other pages add nothing.
            PDFObjectCollection objs = (PDFObjectCollection)m_FontsUnuse[font.FontName + ":" + font.Embed];
            if (objs != null)
            {
                foreach(PDFObject obj in objs)
                {
                    this.m_Objects.Add(obj);
                }
                this.m_FontsUnuse.Remove(font.FontName + ":" + font.Embed);
            }
        }
        internal void AddFontObject(PDFObjectCollection objs)
        {
            foreach(PDFObject obj in objs)
            {
                this.m_Objects.Add(obj);
            }
        }
        internal ResourcesObject CreateResourcesObject()
        {
            return new ResourcesObject(this);
        }
        protected System.Collections.Hashtable m_FontFiles ;
        public void SetFontFiles(string[][] gaiji)
        {
            // Set when a pair has an empty font name; it skips the registry scan entirely.
            bool softEUD=false;
            this.m_FontFiles = new Hashtable();
            Hashtable hs=new Hashtable();
            if (gaiji != null)
            {
                // Building a Font with a family that does not exist yields the substitute family,
                // whose name is kept as the default; if that fails, a fixed fallback name is used.
                string defaultFontName="unNoneFontName";
                try
                {
                    using(System.Drawing.Font defFont=new System.Drawing.Font(defaultFontName,10.0F))
                    {
                      defaultFontName=defFont.Name;
                    }
                }
                catch
                {
                    defaultFontName="Microsoft Sans Serif";
                }

                foreach (string[] gaijiFile in gaiji)
                {
                    // Each pair is font name then file path; null or shorter entries are ignored.
                    if (gaijiFile != null && gaijiFile.Length >= 2)
                    {
                        if(gaijiFile[0]==null || gaijiFile[0]=="")
                        {
                            softEUD=true;
                        }
                        if (string.Compare(gaijiFile[0], "SystemDefaultEUDCFont", true) == 0)
                        {
                            gaijiFile[0] = "SystemDefault";
                        }
                        else
                        {
                            using (System.Drawing.Font destFont = new System.Drawing.Font(gaijiFile[0], 10.0F))
                            {
                                // A name that resolves to the default family without being the
                                // default itself is treated as not installed and skipped;
                                // otherwise the resolved family name is used.
                                if (string.Compare(gaijiFile[0], defaultFontName, true) == 0 || destFont.Name != defaultFontName)
                                {
                                    gaijiFile[0] = destFont.Name;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                        }
                        // Keys are lowercase and end in ":link", the same form built for registry
                        // entries below.
                        gaijiFile[0] += ":LINK";
                        gaijiFile[0] = gaijiFile[0].ToLower();

                        // The first pair for a key wins; later duplicates are ignored.
                        if (!m_FontFiles.ContainsKey(gaijiFile[0]))
                        {
                            if (File.Exists(gaijiFile[1]))
                            {
                                // A path without a backslash is made absolute against the current
                                // directory.
                                if (gaijiFile[1].IndexOf('\\') == -1)
                                {
                                    gaijiFile[1] = Path.GetFullPath(gaijiFile[1]);
                                }
                            }
                            else
                            {
                                // A pair with an empty path adds no file but records the key in
                                // hs, so the registry scan cannot add one either; a pair naming a
                                // missing file is simply skipped.
                                if (gaijiFile[1] == null || gaijiFile[1] == "")
                                {
                                    hs[gaijiFile[0]] = null;
                                }
                                continue;
                            }

                            m_FontFiles.Add(gaijiFile[0], gaijiFile[1]);
                        }
                    }
                }
            }
            if(!softEUD)
            {
                string systemEUD=Environment.SystemDirectory;
                // The fonts folder is the parent of the system directory plus "Fonts\", e.g.
                // C:\Windows\System32 gives C:\Windows\Fonts\.
                systemEUD=systemEUD.Substring(0,systemEUD.LastIndexOf('\\')+1)+"Fonts\\";

                RegistryKey[] keyArr=new RegistryKey[2];
                // The subkeys are named after the default ANSI code page; the current user's key
                // is read before the default user's, and since existing keys are never replaced,
                // the user's entries win.
                keyArr[0]=Registry.CurrentUser.OpenSubKey("EUDC\\"+System.Text.Encoding.Default.CodePage);
                keyArr[1]=Registry.Users.OpenSubKey(".DEFAULT\\EUDC\\"+System.Text.Encoding.Default.CodePage);
                foreach (RegistryKey regKey in keyArr)
                {
                    if (regKey != null)
                    {
                        foreach(string fontName in regKey.GetValueNames())
                        {
                            var obj=regKey.GetValue(fontName);
                            if (obj is string)
                            {
                                string key = fontName;
                                if(string.Compare(key,"SystemDefaultEUDCFont",true)==0)
                                {
                                    key="SystemDefault";
                                }
                                else
                                {
                                    using(System.Drawing.Font destFont=new System.Drawing.Font(fontName,10.0F))
                                    {
                                        key=destFont.Name;
                                    }
                                }
                                key+=":LINK";
                                key=key.ToLower();
                                string filepath=(string)obj;
                                if(filepath!=null && filepath.IndexOf('\\')==-1)
                                {
                                    filepath=systemEUD+filepath;
                                }
                                // A registry entry is added only if its file exists, no earlier
                                // pair or entry already claimed the key, and no empty-path pair
                                // blocked it.
                                if (File.Exists(filepath) && !m_FontFiles.Contains(key) && !hs.ContainsKey(key))
                                {
                                    m_FontFiles.Add(key, filepath);
                                }
                                
                            }
                        }
                        regKey.Close();
                    }
                }
                
            }
            hs.Clear();
            hs = null;

        }
        #endregion
        #region プロパティー

        /// <summary>
        /// 埋め込むフォント
        /// </summary>
        public string[] EmbedFonts
        {
            get
            {
                if(m_EmbedFonts==null) return null;
                // An empty table means every font is embedded and is reported as the single entry
                // "*".
                if(m_EmbedFonts.Count==0) return new string[] {"*"};
                return (string[])new ArrayList(m_EmbedFonts.Values).ToArray(typeof(string));
            }
            set
            {
                // Null or an empty array switches embedding off.
                if(value==null || value.Length==0) m_EmbedFonts = null;
                else
                {
                    m_EmbedFonts = new Hashtable();
                    foreach(string fontName in value)
                    {
                        // "*" anywhere clears the names gathered so far and stops, leaving an
                        // empty table that embeds every font; e.g. {"A","*","B"} embeds all.
                        if(fontName=="*")
                        {
                            m_EmbedFonts.Clear();
                            return;
                        }
                        if(!m_EmbedFonts.Contains(fontName))
                        {
                            m_EmbedFonts.Add(fontName,fontName);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
