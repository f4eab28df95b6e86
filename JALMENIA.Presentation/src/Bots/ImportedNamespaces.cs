// BotBrain imports this namespace, which holds no types; a namespace only exists for a using when this
// assembly declares it (an empty declaration in JALMENIA.Services would not reach this assembly).
namespace JALMENIA.Services.Weapons
{
}
