using System.Diagnostics;

namespace JalvoRia.PDF.Objects
{
   /// <summary>
   /// type for helping track object numbers.
   /// </summary>
   internal class ObjectCounter
   {
      /// <summary>
      /// Numbering starts at 1 because PDF reserves object number 0.
      /// </summary>
      private int m_NextNumber = 1;
      /// <summary>
      /// get the number of the next object
      /// </summary>
      public int GetNumber()
      {
         Debug.Assert(m_NextNumber > 0, "Ran out of PDF Numbers.");
         return this.m_NextNumber++;
      }
      internal void SetLastNumber(int val)
      {
         // The next number handed out follows val, so val itself is treated as taken.
         this.m_NextNumber = val + 1;
      }
   }
}
