/*
 * One page dictionary: it links to its parent Pages node, its Resources and a lazily created
 * content stream, and it takes the paper size from its own MediaBox or, when it has none, from the
 * parent's. Content created through GetGraphics is also added to the shared object collection so
 * it joins the document's objects.
 */
using System;
using System.Drawing;
using JalvoRia.PDF.Drawing;

namespace JalvoRia.PDF.Objects
{
    public class PageObject : PDFObject
    {

        
        #region フィールド
        protected PDFObjectCollection m_Objects;
        #endregion
        internal PageObject(PDFObjectCollection objs)
        {
            m_Objects = objs;
            Dictionary = new PDFObject.DictionaryObject();
            Dictionary["Type"] = "/Page";
        }
        public override string ToString()
        {
            return base.ToString() + "(Page)";
        }
        public override void Dispose()
        {
            if(this.Dictionary!=null)
            {
                this.Dictionary.Clear();
                this.Dictionary = null;
            }
            
        }
        public SizeF PaperSize
        {
            get
            {
                PDFObject.ArrayObject mb=(PDFObject.ArrayObject)Dictionary["MediaBox"];
                // A page without its own MediaBox inherits the parent's; the array values must be
                // boxed floats for the casts below to succeed.
                if(mb==null) mb=(PDFObject.ArrayObject)Parent.Dictionary["MediaBox"];
                return new SizeF((float)mb.Values[2],(float)mb.Values[3]);
            }
            set
            {
                PDFObject.ArrayObject mb=(PDFObject.ArrayObject)Dictionary["MediaBox"];
                // The first set creates a page-level MediaBox of four zeros; only width and height
                // at indexes 2 and 3 are then written, leaving the origin at 0,0.
                if(mb==null) Dictionary["MediaBox"]=mb=new PDFObject.ArrayObject(new object[]{0F,0F,0F,0F});
                mb.Values[2]=value.Width;
                mb.Values[3]=value.Height;
            }

        }
        public ContentObject Content
        {
            get
            {
                if(Dictionary["Contents"]==null) return null;
                // Contents holds a ReferenceObject, so the ContentObject is taken from its target
                // rather than from the entry itself.
                return (ContentObject)((PDFObject.ReferenceObject)Dictionary["Contents"]).Object;
            }
            set
            {
                Dictionary["Contents"]=new PDFObject.ReferenceObject(value);
            }
        }

        public ResourcesObject Resource
        {
            get
            {
                return (ResourcesObject)Dictionary["Resources"];
            }
            set
            {
                Dictionary["Resources"]=value;
            }
        }
        public PagesObject Parent
        {
            get
            {
                return (PagesObject)((PDFObject.ReferenceObject)Dictionary["Parent"]).Object;
            }
            set
            {
                Dictionary["Parent"]=new PDFObject.ReferenceObject(value);
            }
        }
        public JalvoRia.PDF.Drawing.Graphics GetGraphics()
        {
            return this.GetGraphics(null);
        }
        public JalvoRia.PDF.Drawing.Graphics GetGraphics(System.Drawing.Graphics g)
        {
            // The Graphics is created only once per page; later calls return the same object, and
            // the System.Drawing.Graphics passed in is used only on that first call.
            if(Content == null)
            {
                Content = new JalvoRia.PDF.Drawing.Graphics(this,g);
                this.m_Objects.Add(this.Content);
            }
            return (JalvoRia.PDF.Drawing.Graphics)this.Content;
        }
    }

}
