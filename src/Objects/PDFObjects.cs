/*
 * Defines the in-memory model of a PDF document: numbered objects that can hold a dictionary,
 * array, string or reference value, stream objects that carry byte data, and a collection that
 * numbers and looks up those objects. An object's Value and Dictionary stay in step, so setting a
 * dictionary through either one makes it reachable by the other. The collection gives each added
 * object a number from its counter and can renumber the whole list from 1.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using JalvoRia.PDF;

namespace JalvoRia.PDF.Objects
{
	//オブジェクトの総合クラス						オブジェクト番号
	public class PDFObject : ObjectBase,IDisposable
	{
		/// <summary>
		/// Object number; 0 means unnumbered, and it is also the value an object gets when removed
		/// from the collection.
		/// </summary>
		internal int 			m_Number;
		protected object		m_Value;
		protected DictionaryObject	m_Dictionary;
//		暗号化オブジェクト（暗号化されたオブジェクトに追加）
		internal EncryptObject	m_Encrypt;

		//参照オブジェクト
		public class ReferenceObject : ObjectBase
		{
			protected PDFObject m_Object;

			public ReferenceObject()
			{
			}

			public ReferenceObject(PDFObject obj)
			{
				m_Object = obj;
			}

			public PDFObject Object
			{
				get
				{
					return m_Object;
				}
			}
		}

		//配列オブジェクト
		public class ArrayObject : ObjectBase
		{
			protected ArrayList		m_Values = new ArrayList();

			public ArrayObject()
			{
			}

			public ArrayObject(params Object[] vals)
			{
				m_Values.AddRange(vals);
			}

			public ArrayList Values
			{
				get
				{
					return m_Values;
				}
			}
		}

		//文字列オブジェクト
		public class StringObject : ObjectBase
		{
			protected string m_Value = null;
			public Encoding Encoding = null;

			public StringObject()
			{
			}

			public StringObject(string str) : this(str,null)
			{
			}

			public StringObject(string str,Encoding enc)
			{
				m_Value		= str;
				this.Encoding = enc;
			}

			public string Value
			{
				get
				{
					return m_Value;
				}
				set
				{
					m_Value = value;
				}
			}
		}

		//ディクショナリオブジェクト
		public class DictionaryObject : ObjectBase
		{
			/// <summary>
			/// Keys in the order they were first set, because the Hashtable below does not keep
			/// insertion order; Keys returns this list.
			/// </summary>
			internal ArrayList		m_Items = new ArrayList();
			protected string		m_String = "";
			protected Hashtable		m_Values = new Hashtable();

			public DictionaryObject()
			{
			}

			public object this[string key]
			{
				get
				{
					return m_Values[key];
				}
				// Assigning to an existing key replaces its value but keeps its original position
				// in m_Items; only a new key is appended.
				set
				{
					if ( m_Values.ContainsKey(key) == true)
					{
						m_Values[key] = value;
					}
					else
					{
						m_Items.Add(key);
						m_Values.Add(key,value);
					}
				}
			}

			public ICollection Keys
			{
				get
				{
					return m_Items;
				}
			}

			public void Remove(string key)
			{
				m_Items.Remove(key);
				m_Values.Remove(key);
			}

			public bool ContainsKey(string key)
			{
				return m_Values.ContainsKey(key);
			}

			public void Clear()
			{
				m_Items.Clear();
				m_Values.Clear();
			}
		}


		//コンストラクタ
		public PDFObject()
		{
		}


		//解放
		public virtual void Dispose()
		{
		}


		//文字出力
		public override string ToString()
		{
			// For number 5 this gives "5 0 obj"; an unnumbered object gives an empty string.
			if ( this.Number != 0 )
			{
				return this.Number + " 0 obj";
			}
			else
			{
				return "";
			}
		}

		//値の更新
		public virtual void Commit()
		{
		}

		//プロパティ
		public int Number
		{
			get
			{
				return m_Number;
			}
		}

		internal object Value
		{
			get
			{
				return m_Value;
			}
			// Keeps m_Dictionary in step with the value: a DictionaryObject is also exposed
			// through Dictionary, and any other value clears it.
			set
			{
				m_Value = value;
				if ( value is DictionaryObject)
				{
					m_Dictionary = (DictionaryObject)(value);
				}
				else
				{
					m_Dictionary = null;
				}
			}
		}

		public DictionaryObject Dictionary
		{
			get
			{
				return m_Dictionary;
			}
			set
			{
				m_Value = m_Dictionary = value;
			}
		}

		public EncryptObject Encrypt
		{
			get
			{
				return m_Encrypt;
			}
			set
			{
				m_Encrypt = value;
			}
		}
	}


	//バイナリストリームオブジェクト
	public class BinaryStreamObject : StreamObject
	{
		//コンストラクタ
		public BinaryStreamObject()
		{
			m_FilterType = enum_FilterType.Raw;
			// Replaces the dictionary created by the StreamObject constructor with null, so this
			// object has no dictionary unless one is set later.
			this.Dictionary = null;
		}

		public BinaryStreamObject(byte[] bytes) : this()
		{
			m_Value = bytes;
		}

		//値の更新
		public override void Commit()
		{
		}
	}


	//ストリームオブジェクト
	public class StreamObject : PDFObject
	{
		protected enum_FilterType		m_FilterType = enum_FilterType.Flate;

		protected System.IO.MemoryStream		m_MemoryStream;

		public enum enum_FilterType
		{
			Raw,
			Flate,
			DCTDecode
		}

		//コンストラクタ
		public StreamObject()
		{
			m_MemoryStream = new System.IO.MemoryStream();

			this.Dictionary = new DictionaryObject();
		}

		//取得
		public virtual byte[] GetStream()
		{
			if ( m_MemoryStream == null )
				return null;

			// GetBuffer returns the whole internal buffer, which can be longer than the written
			// data; use GetStreamLength for the valid byte count.
			return m_MemoryStream.GetBuffer();
		}

		//ストリームデータ長取得
		public virtual int GetStreamLength()
		{
			if ( m_MemoryStream == null )
				return 0;

			return (int)(m_MemoryStream.Length);
		}

		//ストリーム閉鎖(取得直前に行う)
		public virtual void CloseStream()
		{
		}

		//解放
		public override void Dispose()
		{
			if ( m_MemoryStream != null )
			{
				m_MemoryStream.Close();
			}
			m_MemoryStream = null;
		}

		//値の更新
		public override void Commit()
		{
			// Stores the current stream byte count as a long under the Length key.
			this.Dictionary["Length"] = m_MemoryStream.Length;
		}

		//プロパティ
		public enum_FilterType FilterType
		{
			get
			{
				return m_FilterType;
			}
			set
			{
				m_FilterType = value;
			}
		}
	}


	//PDFオブジェクトコレクション
	public class PDFObjectCollection : CollectionBase
	{
		private ObjectCounter	m_Counter = null;
		private string			m_Version = "1.3";
		private float			m_VersionNumber = 1.3f;

		internal PDFObjectCollection()
		{
		}

		internal PDFObjectCollection(ObjectCounter counter)
		{
			m_Counter = counter;
		}

		public PDFObject this[int idx]
		{
			// Looks up by object number, not by list position, scanning in order; returns null
			// when no object has that number.
			get
			{
				foreach(PDFObject obj in this.InnerList )
				{
					if ( obj.Number == idx )
						return obj;
				}

				return null;
			}
		}

		public string Version
		{
			get
			{
				return m_Version;
			}
			set
			{
				m_Version = value;
				// Parses with the invariant culture so "1.4" becomes 1.4f whatever the local
				// decimal separator; text that is not a number throws.
				m_VersionNumber = float.Parse(m_Version, CultureInfo.InvariantCulture);
			}
		}

		public float VersionNumber
		{
			get
			{
				return m_VersionNumber;
			}
		}

		internal ObjectCounter Counter
		{
			get
			{
				return m_Counter;
			}
		}

		/// <summary>
		/// Puts obj in place of the entry numbered idx and gives obj that number; if no entry has
		/// that number, nothing changes.
		/// </summary>
		internal void ChangeObject(int idx,PDFObject obj)
		{
			int i = 0;
			for(i=0;i<this.InnerList.Count;i++)
			{
				if ( ((PDFObject)InnerList[i]).Number == idx )
					break;
			}

			if ( i<this.InnerList.Count)
			{
				this.InnerList[i] = obj;
				obj.m_Number = idx;
			}
		}

		//オブジェクト追加
		public int Add(PDFObject obj)
		{
			if ( obj == null )
				return 0;

			if ( m_Counter != null )
			{
				// Unnumbered objects take the counter's next number; an already numbered one
				// instead passes the larger of its number and Count+1, e.g. number 3 with 4
				// objects passes 5.
				if ( obj.Number == 0 )
					obj.m_Number = m_Counter.GetNumber();
				else
					m_Counter.SetLastNumber(Math.Max(obj.Number, this.InnerList.Count+1));
			}

			return this.InnerList.Add(obj);
		}

		//オブジェクト削除
		public void Remove(PDFObject obj)
		{
			if ( obj == null )
				return;

			// Clears the number first so the removed object reads as unnumbered.
			obj.m_Number = 0;

			this.InnerList.Remove(obj);
		}

		//オブジェクトの検索		
		public PDFObject FindObject(Type type)
		{
			foreach (PDFObject obj in InnerList)
			{
				Type objType = obj.GetType();

				// Walks up the base types, so asking for StreamObject also matches a
				// BinaryStreamObject.
				while ( objType != null )
				{
					if ( objType == type )
						return obj;

					objType = objType.BaseType;
				}
			}

			return null;
		}

		//オブジェクトの検索		
		public PDFObject[] FindObjects(Type type)
		{
			ArrayList aryObjs = new ArrayList();

			foreach (PDFObject obj in InnerList)
			{
				Type objType = obj.GetType();

				while ( objType != null )
				{
					if ( objType == type )
						aryObjs.Add(obj);

					objType = objType.BaseType;
				}
			}

			return (PDFObject[])aryObjs.ToArray(typeof(PDFObject));
		}

		//オブジェクト連番整理
		public void Numbering()
		{
			// Renumbers in list order from 1, then gives the counter the last number used.
			for(int i=0;i<this.InnerList.Count;i++)
			{
				((PDFObject)this.InnerList[i]).m_Number = i + 1;
			}

			m_Counter.SetLastNumber(this.InnerList.Count);
		}
	}
}
