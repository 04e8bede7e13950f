using System;
using System.Reflection;

namespace JalvoRia.PDF.Objects
{
   /// <summary>
   ///  ObjectBase is a base class.  It provides a CloneTo method that copies the
   ///  non-private field values of this object to another object.
   /// </summary>
   public class ObjectBase
   {
      /// <summary>
      /// Copies the non-private field values of this object to the given object
      /// </summary>
      /// <param name="obj">Object to copy this to</param>
      public virtual void CloneTo(ObjectBase obj)
      {
         // get all the fields of the current instance
         FieldInfo[] sourceFields = this.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
         // top level iteration, one iteration per field
         foreach (FieldInfo field in sourceFields)
         {
            // Reflection on this type returns private fields of base classes only if declared
            // here. Non-private fields are copied by name, and reference values are shared rather
            // than duplicated.
            if (!field.IsPrivate)
            {
               // get the matching field in the obj
               FieldInfo targetField = obj.GetType().GetField(field.Name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
               if (targetField != null)
               {
                  //copy value to the other object
                  object val = field.GetValue(this);
                  // A same-named field of an incompatible type makes SetValue throw.
                  targetField.SetValue(obj, val);
               }
            }
         }
      }
   }
}
