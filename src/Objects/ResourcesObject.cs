/*
 * Resource dictionary of one page: it starts with a ProcSet and adds Font, XObject and Pattern
 * sub-dictionaries the first time each kind is used, filling them with references to objects that
 * the shared ResourceManager creates or reuses.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Drawing.Imaging;

namespace JalvoRia.PDF.Objects
{
    public class ResourcesObject : PDFObject
    {
        #region 内部フィールド
        public ResourceManager ResourceManager;
        protected Hashtable m_UseFont;
        protected PDFObject.DictionaryObject m_FontDic;
        protected PDFObject.DictionaryObject m_ImageDic;
        protected PDFObject.DictionaryObject m_PatternDic;
        #endregion

        #region 内部メソッド

        internal ResourcesObject(ResourceManager resman)
        {
            m_UseFont = new Hashtable();
            this.ResourceManager=resman;
            Dictionary = new PDFObject.DictionaryObject();
            Dictionary["ProcSet"] = new PDFObject.ArrayObject("/PDF","/Text","/ImageC","/ImageB","/ImageI");
        }
        public override string ToString()
        {
            return base.ToString() + "(Resources)";
        }
        #endregion

        internal FontObject GetFontObject(System.Drawing.Font font)
        {
            string name = font.Name;
            
            // Style becomes a name suffix, e.g. bold and italic together give ",BoldItalic";
            // underline and strikeout add nothing.
            if((font.Style & (FontStyle.Italic | FontStyle.Bold))==(FontStyle.Italic | FontStyle.Bold))
            {
                name += ",BoldItalic";
            }
            else if ((font.Style & FontStyle.Bold) == FontStyle.Bold)
            {
                name += ",Bold";
            }
            else if ((font.Style & FontStyle.Italic) == FontStyle.Italic)
            {
                name += ",Italic";
            }
            // Embedding is decided from the plain family name, while the cache key uses the
            // suffixed name.
            return this.ResourceManager.GetFontObject(name, this.ResourceManager.IsEmbed(font.Name));
        }
        internal void UseFontObject(FontObject font)
        {
            // Fonts are tracked by number so each is registered once per resources object; the
            // first registration also lets the manager move the font's objects into the document.
            if(!m_UseFont.Contains(font.Number))
            {
                this.ResourceManager.UseFontObject(font);
                this.m_UseFont.Add(font.Number,font);
                if(m_FontDic==null)
                {
                    m_FontDic=new PDFObject.DictionaryObject();
                    this.Dictionary["Font"] = m_FontDic;
                }
                m_FontDic[font.Name] = new PDFObject.ReferenceObject(font);
            }
        }
        internal ImageObject UseImageObject(ImageBinary image)
        {
            if(m_ImageDic==null)
            {
                m_ImageDic=new PDFObject.DictionaryObject();
                Dictionary["XObject"] =m_ImageDic;
            }
            ImageObject obj=ResourceManager.GetImageObject(image);
            // The entry is written on every call; when the manager reuses an image, the name and
            // target stay the same.
            m_ImageDic[obj.Name]=new PDFObject.ReferenceObject(obj);
            return obj;
        }

        internal PatternObject UsePatternObject(TextureBrush brush,short dpi)
        {
            if (m_PatternDic == null)
            {
                m_PatternDic = new PDFObject.DictionaryObject();
                Dictionary["Pattern"] = m_PatternDic;
            }
            PatternObject obj = ResourceManager.GetPatternObject(brush,dpi);
            // A pattern already listed for this resources object is not added again.
            if (!m_PatternDic.ContainsKey(obj.Name))
            {
                m_PatternDic[obj.Name] = new PDFObject.ReferenceObject(obj);
            }
            return obj;
        }
    }
}
