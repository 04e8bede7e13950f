/*
 * Document information dictionary: each string property reads or writes a StringObject under its
 * own key, and CreationDate is kept as a PDF date string that is set to the current local time
 * when the object is built.
 */
using System;
using System.Globalization;

namespace JalvoRia.PDF.Objects
{
    public class InfoObject : PDFObject
	{
		#region Internal

        internal InfoObject()
		{
            this.Dictionary = new PDFObject.DictionaryObject();
            this.CreationDate  = System.DateTime.Now;
		}
		#endregion
		#region Event Handlers
        public override string ToString()
        {
            return base.ToString() + "(Info)";
        }
		#endregion
		#region Public Properties

        public string Title
        {
            get
            {
                return this.GetString("Title");
            }
            set
            {
                this.Set("Title", value);
            }
        }
        public string Author
        {
            get
            {
                return this.GetString("Author");
            }
            set
            {
                this.Set("Author", value);
            }
        }
        public string Subject
        {
            get
            {
                return this.GetString("Subject");
            }
            set
            {
                this.Set("Subject", value);
            }
        }
        public string Creator
        {
            get
            {
                return this.GetString("Creator");
            }
            set
            {
                this.Set("Creator", value);
            }
        }
        public string Producer
        {
            get
            {
                return this.GetString("Producer");
            }
            set
            {
                this.Set("Producer", value);
            }
        }
        public System.DateTime CreationDate
        {
            get
            {
                // Skips the two-character "D:" prefix and parses only the 14 date and time digits,
                // so the stored offset is dropped on reading.
                return System.DateTime.ParseExact(
                    ((PDFObject.StringObject)this.Get("CreationDate")).Value.Substring(2, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            }
            set
            {
                // Stores "D:", fourteen digits of local date and time, then the offset with its
                // colon replaced by a quote, so an offset of +09:00 becomes +09'00 and the
                // appended quote gives +09'00'.
                this.Set("CreationDate", "D:" + new DateTimeOffset(value).ToString("yyyyMMddHHmmsszzz", CultureInfo.InvariantCulture).Replace(':', '\'') + "'");
            }
        }

		#endregion

        #region Protected Methods

        protected object Get(string item)
        {
            // Missing keys yield an empty string rather than null, so GetString returns null for
            // them because "" is not a StringObject.
            object val = this.m_Dictionary[item];
            if (val != null)
                return val;
            return "";
        }
        protected string GetString(string item)
        {
            object val = this.Get(item);
            if (val is PDFObject.StringObject)
                return ((PDFObject.StringObject)val).Value;
            return null;
        }
        protected void Set(string item,object val)
        {
            // Assigning null removes the entry; any other value is stored as a StringObject of its
            // ToString text.
            if(val == null)
                this.m_Dictionary.Remove(item);
            else
                this.m_Dictionary[item] = new PDFObject.StringObject(val.ToString());
        }
            #endregion
    }
}
