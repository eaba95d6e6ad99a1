/*
 * Declares the 'moov' box as a Box built from its type alone.
 */
namespace H263Codec {
    
    
    internal sealed class MoovBox : App.Boxes.Box {
        
        public MoovBox() : 
                base(IsoMedia.BoxTypes.moov) {
        }
    }
}
