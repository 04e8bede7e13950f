/*
 * Builds and owns the object graph of one PDF document. The constructor creates a counter, an
 * object collection that uses it, and a resource manager and page tree that both receive that
 * collection. It then adds a root object that refers to the page tree, followed by the page tree
 * itself. Info is created on first read and encryption on assignment, and each is added to the
 * same collection. Dispose disposes every collected object, then the resource manager.
 */
using System;
using JalvoRia.PDF.Objects;
namespace JalvoRia.PDF {
    public class Document: IDisposable {
        private EncryptObject m_Encrypt = null;
        private InfoObject m_Info = null;
        private PagesObject m_Pages = null;
        private ResourceManager m_ResourceManager = null;
        private PDFObjectCollection m_Objects = null;
        
        internal ObjectCounter ObjectCounter = null;
        
        public Document() {
            // Order matters here: each object built below takes one or more of the objects built
            // before it.
            ObjectCounter = new ObjectCounter();
            m_Objects = new PDFObjectCollection(ObjectCounter);
            m_ResourceManager = new ResourceManager(m_Objects);
            m_Pages = new PagesObject(m_ResourceManager, m_Objects);
            m_Objects.Add(new RootObject(m_Pages));
            m_Objects.Add(m_Pages);
        }
      
        public void Dispose() {
            foreach (PDFObject obj in m_Objects) {
                obj.Dispose();
            }
            m_ResourceManager.Dispose();
        }
        public string Version {
            get { return m_Objects.Version; }
            set { m_Objects.Version = value; }
        }
        public EncryptObject Encrypt {
            get { return m_Encrypt; }
            set { 
                m_Encrypt = value;
                this.Objects.Add(m_Encrypt);
            }
        }
        public string[][] EUDCFiles {
            set { m_ResourceManager.SetFontFiles(value); }
        }
        public InfoObject Info {
            get {
                // Reading Info, even only to inspect it, adds an info object to the collection.
                if (m_Info == null) this.Objects.Add(m_Info = new InfoObject());
                return m_Info;
            }
        }
        public PagesObject Pages {
            get { return m_Pages; }
        }
        public ResourceManager Resources {
            get { return m_ResourceManager; }
        }
        public PDFObjectCollection Objects {
            get { return m_Objects; }
        }
    }
}
