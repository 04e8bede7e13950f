/*
 * Document catalog whose Pages entry references the root of the page tree; the parameterless
 * constructor leaves the dictionary unset.
 */
using System;

namespace JalvoRia.PDF.Objects
{
    public class RootObject : PDFObject
    {
        public RootObject()
        {
        }
        public RootObject(PagesObject pages)
        {
            Dictionary = new PDFObject.DictionaryObject();
            Dictionary["Type"] = "/Catalog";
            Dictionary["Pages"] = new PDFObject.ReferenceObject(pages);
        }
        public override string ToString()
        {
            return base.ToString() + "(Root)";
        }
    }
}
