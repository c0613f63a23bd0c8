/*
 * Declares an Arena subclass with no members of its own.
 */
using UnityEngine;

public class TutorialArena : Arena
{
}
