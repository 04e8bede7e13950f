/*
 * Holds a page's content stream: drawing operators are written as text through Writer into a
 * memory stream encoded with code page 1252, and Commit flushes that text before the base stream
 * object finishes.
 */
using System;
using System.IO;
using System.Text;
using JalvoRia.PDF.Drawing;

namespace JalvoRia.PDF.Objects
{
    public class ContentObject : StreamObject
    {
        #region フィールド
        
        protected TextWriter m_Writer;
        #endregion
        protected PageObject  m_Page;
        
         
        internal ContentObject()
        {

        }
        internal ContentObject(PageObject page)
        {
            m_Page=page;
            Dictionary = new PDFObject.DictionaryObject();
            m_MemoryStream=new MemoryStream();
            m_Writer = new StreamWriter(m_MemoryStream, Encoding.GetEncoding(1252));
        }
        public override string ToString()
        {
            return base.ToString() + "(Content)";
        }
        public override void Commit()
        {
            // The flush must come first so text still buffered in the StreamWriter reaches
            // m_MemoryStream before base.Commit works with it.
            m_Writer.Flush();
            base.Commit();
        }
        public override void Dispose()
        {
            if(m_Writer!=null) m_Writer.Close();
            m_Writer=null;
            if(this.Dictionary!=null)
            {
                this.Dictionary.Clear();
            }
            this.Dictionary = null;
            base.Dispose();
        }
        public TextWriter Writer
        {
            get
            {
                // After Dispose, or when the parameterless constructor was used, the writer is
                // null, so any access raises ErrAlreadyProcess.
                if(m_Writer==null) throw new Exception.ErrAlreadyProcess();
                return m_Writer;
            }
        }
    }
}
