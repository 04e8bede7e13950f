/*
 * Keeps parsed metafile records in read order; Play replays each record onto a Graphics, Dispose
 * calls each record's Dispose, and object lookup by id returns null.
 */
using System;
using System.Collections;
using System.Drawing;

namespace JalvoRia.PDF.Drawing.EMF
{
	public class Document : System.Collections.CollectionBase, IDocument, IDisposable
	{
		public Records.Record this[int idx]
		{
			get
			{
				return (Records.Record)InnerList[idx];
			}
		}

		public void Play(Graphics g)
		{
			foreach(Records.Record rec in InnerList)
			{
				rec.Play(g);
			}
		}

		public void Add(Records.Record rec)
		{
			InnerList.Add(rec);
		}

		public void Dispose()
		{
			foreach(Records.Record rec in InnerList)
			{
				rec.Dispose();
			}
		}

		Records.Record IDocument.GetObject(int id)
		{
			return null;
		}
	}
}
