/*
 * Its constant and static width can be used without an instance, but constructing one always
 * throws NotSupportedException.
 */
using System;

namespace com.torrimex.mobilestubs
{
   public class MgSplitContainer
   {      
      public const int SPLITTER_STYLE_HORIZONTAL = 2;
      /// <summary>
      /// Not initialized or readonly, so it starts at zero and any code may reassign it.
      /// </summary>
      public static int SPLITTER_WIDTH; 

      public MgSplitContainer()
      {
         throw new System.NotSupportedException(); 
      }
   }
}
