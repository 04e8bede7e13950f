/*
 * Root of the page tree: CreatePage builds a page, links it back here as its parent, gives it a
 * fresh ResourcesObject, adds it to the shared collection and appends a reference to Kids, keeping
 * Count equal to the number of kids.
 */
using System;
using System.Drawing;
using JalvoRia.PDF.Drawing;

namespace JalvoRia.PDF.Objects
{
    public class PagesObject : PDFObject
    {
        #region フィールド
        protected PDFObjectCollection m_Objects;
        protected ArrayObject m_Pages;
        protected ResourceManager m_ResourceManager;
        #endregion
        internal PagesObject(ResourceManager resources,PDFObjectCollection objs)
        {
            m_ResourceManager=resources;
            m_Objects = objs;
            m_Pages = new PDFObject.ArrayObject();
            Dictionary = new PDFObject.DictionaryObject();
            Dictionary["Type"] = "/Pages";
            Dictionary["Count"] = 0;
            Dictionary["Kids"] = m_Pages;
            // Default paper size, width 595 and height 842, for every page that sets none;
            // PageObject.PaperSize falls back to this array.
            Dictionary["MediaBox"] = new PDFObject.ArrayObject(new object[]{0F, 0F, 595F, 842F});
            Dictionary["Rotate"] = 0;
        }
        public override string ToString()
        {
            return base.ToString() + "(Pages)";
        }

        #region プロパティー
        
        public SizeF PaperSize
        {
            get
            {
                PDFObject.ArrayObject mb=(PDFObject.ArrayObject)Dictionary["MediaBox"];
                return new SizeF((float)mb.Values[2],(float)mb.Values[3]);
            }
            set
            {
                PDFObject.ArrayObject mb=(PDFObject.ArrayObject)Dictionary["MediaBox"];
                // Changing this resizes every page that has no MediaBox of its own.
                mb.Values[2]=value.Width;
                mb.Values[3]=value.Height;
            }
        }
        public int Count
        {
            get
            {
                return m_Pages.Values.Count;
            }
        }
        #endregion
        #region インデックス
        
        public PageObject this[int idx]
        {
            get
            {
                // Kids stores references, so the page is unwrapped from its ReferenceObject; idx
                // follows creation order.
                return (PageObject)((PDFObject.ReferenceObject)m_Pages.Values[idx]).Object;
            }
        }
        #endregion
        #region メソッド
        public PageObject CreatePage()
        {
            PageObject page = new PageObject(m_Objects);
            page.Parent = this;
            // Each page gets its own resources object, while the fonts and images behind it are
            // shared through the ResourceManager.
            page.Resource = m_ResourceManager.CreateResourcesObject();
            this.Add(page);
            return page;
        }
        protected void Add(PageObject page)
        {
            m_Objects.Add(page);
            m_Pages.Values.Add(new ReferenceObject(page));
            // Count is rewritten after each add so the dictionary entry matches the length of the
            // Kids array.
            this.Dictionary["Count"] = m_Pages.Values.Count;
        }
        #endregion
    }
}
