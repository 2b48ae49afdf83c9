/*
 * Stores a flag as an int that Interlocked reads by adding zero and writes by exchanging 1 or 0,
 * so each access is atomic.
 */
using System.Threading;

namespace SelmeTix {
   public class AtomicBool  {
      private int m_value;
      public bool Value {
         get {
            return Interlocked.Add( ref m_value, 0 ) != 0;
         }
         set {
            Interlocked.Exchange( ref m_value, value ? 1 : 0 );
         }
      }

      public AtomicBool() {
      }
      public AtomicBool(bool value) {
         Value = value;
      }
   }
}
