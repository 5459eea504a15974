/*
 * Holds a list of fake player names that can be edited as a Unity asset, and picks one at random
 * on request. The array below is only the default: an asset created from the menu can replace it
 * in the inspector.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New bot names pack", menuName = "HJOnline/Bot names pack")]
public class BotNamesPack : ScriptableObject
{
    public string[] Names = new string[]
    {
        "Trump",
        "YourMom",
        "BlockchainHero",
        "CM_God",
        "Alien",
        "Agent Dale",
        "ADVarkonen",
        "Princess",
        "UNICORN",
        "BDSM_guru",
        "GrumpyCat",
        "NAGIBATOR666",
        "HanzoMain",
        "chicken_dinner",
        "PlugInBaby",
        "Zombie",
        "BlackOverlord",
        "PC_Master_Race",
        "IAmTheNight",
        "SvetaPunch",
        "GloriousBasterd",
        "IcelandDog",
        "HumbertHumbert",
        "EthereumGod",
        "CryptoTitty",
        "WITNESSME",
        "MadMax",
        "DeadMario",
        "NinjaSexParty",
        "HumanPlayer",
        "Plumbus",
        "GG",
        "OnePunchMan",
        "JustADog",
        "DOGGO",
        "LazerEye",
        "Roadhog",
        "Private Brian",
        "LONGEST_NAME_TO_BREAK_THE_GAME",
        "ChineseProPlayer",
        "YourMortalEnemy",
        "Pike Tyson",
        "Fast ball",
        "CrushYourBall",
        "TurboKiller",
        "CrazyPanda",
        "MysteriousBeaver",
        "Link",
        "TheGreatDestroyer",
        "DirtyHarry",
        "DESPACITO",
        "NakedCrocodile",
        "PrettyLady",
        "MySonLovesThisGame",
        "ThePope",
        "TinyHunter",
        "SexyAndIKnowIt",
        "CallMe",
        "DONTLOOKATME",
        "Dude"
    };

    /// <summary>
    /// Returns Names[(r + offset) % Length], where r is a fresh random int from 0 to int.MaxValue -
    /// 1. With the default 60 names, r = 125 and offset = 3 give 128 % 60 = 8, the ninth name.
    /// Names must not be empty, since a zero length makes the modulo throw.
    /// </summary>
    public string GetRandomName(int offset)
    {
        var index = (UnityEngine.Random.Range(0, int.MaxValue) + offset) % Names.Length;
        return Names[index];
    }
}
