/*
 * Declares lookup of a record by its integer id within a document.
 */
namespace JalvoRia.PDF.Drawing.EMF
{
	interface IDocument
	{
		Records.Record GetObject(int id);
	}
}
