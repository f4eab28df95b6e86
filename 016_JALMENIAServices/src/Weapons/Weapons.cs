// BotBrain imports this namespace; the bots use no type from it, so it is declared empty.
namespace JALMENIA.Services.Weapons {
}
