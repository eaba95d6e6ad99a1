// named by PCMMediaStreamSource's usings; it takes nothing from it
namespace EvtaFen.Exceptions
{
}
