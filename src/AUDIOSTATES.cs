/*
 * Lists the three audio states the game hands to its audio manager.
 */
using UnityEngine;

public enum AUDIOSTATES
{
    MENU,
    GAMEPLAY,
    WIN
}
