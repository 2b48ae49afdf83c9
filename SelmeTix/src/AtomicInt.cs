/*
 * Wraps an int whose every get and set goes through Interlocked: adding zero reads it atomically
 * and Exchange replaces it.
 */
using System.Threading;

namespace SelmeTix {
   public class AtomicInt {
      private int m_value;
      public int Value {
         get {
            return Interlocked.Add( ref m_value, 0 );
         }
         set {
            Interlocked.Exchange( ref m_value, value );
         }
      }

      public AtomicInt() {
      }
      public AtomicInt(int value) {
         Value = value;
      }
   }
}
