/*
 * Computes the standard CRC-32 checksum incrementally from a 256-entry table built from the
 * reflected polynomial 0xEDB88320. The first constructor to run builds the table under a lock, and
 * every instance then shares it. Each instance keeps its own running value, which Clear resets,
 * Set updates and Value reports inverted.
 */
namespace JalvoRia.Zip {
    public class CRC32 {
        private static object s_CRC32TableSync = new object();
        private static uint[] s_CRC32Table = null;
        
        //Instance fields
        private uint m_Value;
        
        public CRC32() {
            lock( s_CRC32TableSync ) {
                if( s_CRC32Table is null ) {
                    uint polynomial = 0xEDB88320;
                    s_CRC32Table = new uint[ 256 ];
                    {
                        uint temp;
                        // Entry i is i shifted right eight times, XORing in the polynomial
                        // whenever a 1 bit falls out. For 128, the single 1 bit reaches the bottom
                        // on the last step, giving 0xEDB88320.
                        for( int i = 0; i < 256; i++ ) {
                            temp = (uint)i;
                            for( int j = 8; j > 0; j-- ) {
                                if( ( temp & 1 ) == 1 ) temp = ( temp >> 1 ) ^ polynomial;
                                else temp >>= 1;
                            }
                            s_CRC32Table[ i ] = temp;
                        }
                    }
                }
            }
            Clear();
        }

        //Reset the CRC Value.
        public void Clear() {
            m_Value = 0xFFFFFFFF;
        }

        //Calulate CRC Value
        public void Set( byte[] buf, int index, int count ) {
            for( ; count > 0; count-- )
                m_Value = s_CRC32Table[ (int)( ( buf[ index++ ] ^ m_Value ) & 0xFF ) ] ^ ( m_Value >> 8 );
        }

        //Return CRC Value.
        public uint Value => ( ~m_Value );
    }
}
