/*
 * A Menu with no members of its own, using the base behaviour.
 */
using UnityEngine;

public class MenuJoin : Menu
{
}
