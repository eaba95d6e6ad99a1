/*
 * G.711 speech codecs; Law_Mu and Law_A are aliases that equal G711U and G711A, not extra members.
 */
namespace EvtaFen.Audio
{
    public enum SpeechCodec
    {
        G711U,
        G711A,
        Law_Mu = G711U,
        Law_A = G711A
    }
}
