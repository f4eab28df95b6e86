// CoopManager imports JALMENIA.Infrastructure.Characters; no infrastructure class for characters
// exists yet, so the namespace is declared empty.
namespace JALMENIA.Infrastructure.Characters
{
}
