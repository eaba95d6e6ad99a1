/*
 * Empty static constructor and Initialize; calling Initialize does nothing.
 */
namespace NalUnits {
    
    
    internal static class Bootstrap {
        
        static Bootstrap() {
        }
        
        public static void Initialize() {
        }
    }
}
