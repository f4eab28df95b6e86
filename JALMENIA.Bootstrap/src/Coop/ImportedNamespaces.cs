// CoopManager imports these namespaces, which hold no types yet; a namespace only exists for a using
// when this assembly declares it.
namespace JALMENIA.Core.Round
{
}

namespace JALMENIA.Infrastructure.Characters
{
}
