/*
 * AuthoredCatalog maps slot numbers to the game definitions registered during content loading.
 * AuthoredRound holds one play of a game: a bit per element index for clicked targets, the
 * player's live position, elapsed time and an outcome of 0 while running, 1 for a win or -1 for a
 * loss. Callers drive it with Click for pointer presses and Step each frame; once the outcome is
 * non-zero both return 0 and change nothing. During the first 0.6 seconds hazard contact and
 * out-of-order clicks are ignored instead of losing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EntertainmentPack;

/// <summary>Compiled microgame definitions indexed by slot.</summary>
public static class AuthoredCatalog
{
    private static readonly Dictionary<int, AuthorGame> games = new Dictionary<int, AuthorGame>();

    public static AuthorGame Game(int slot)
    {
        return games.TryGetValue(slot, out AuthorGame game) ? game : null;
    }

    public static void Register(AuthorGame game)
    {
        games.Add(game.slot, game);
    }
}

/// <summary>Deterministic play state.</summary>
public sealed class AuthoredRound
{
    public readonly AuthorGame Game;
    /// <summary>
    /// Bit i marks element i as clicked; Validate's 48-element limit keeps every index inside 64
    /// bits.
    /// </summary>
    public ulong Mask;
    public float X, Y;
    public float Elapsed;
    public int Outcome;
    /// <summary>
    /// Index of the last player element, or -1 when there is none; move and survive games are
    /// validated to have exactly one.
    /// </summary>
    private int player = -1;

    public AuthoredRound(AuthorGame game)
    {
        Game = game;
        for (int i = 0; i < game.elements.Length; i++)
        {
            if (game.elements[i].kind == "player")
            {
                player = i;
                X = game.elements[i].x;
                Y = game.elements[i].y;
            }
        }
    }

    /// <summary>
    /// Every element except the player moves from its authored start along its velocity, with time
    /// scaled by speed, and bounces within the 800 by 360 canvas.
    /// </summary>
    public (float X, float Y) Position(int index, float time, float speed)
    {
        AuthorElement element = Game.elements[index];
        if (index == player)
        {
            return (X, Y);
        }
        return (AuthoredRules.Position(element.x, element.vx, time * speed, 800 - element.w),
            AuthoredRules.Position(element.y, element.vy, time * speed, 360 - element.h));
    }

    public int Click(int index)
    {
        if (Outcome != 0 || index < 0 || index >= Game.elements.Length)
        {
            return 0;
        }
        AuthorElement element = Game.elements[index];
        // In click and sequence games, clicking a hazard after the grace period loses the round.
        if ((Game.mode == "click" || Game.mode == "sequence") && element.kind == "hazard" && Elapsed >= 0.6f)
        {
            return Outcome = -1;
        }
        if ((Game.mode != "click" && Game.mode != "sequence") || element.kind != "target" ||
            (Mask & (1UL << index)) != 0)
        {
            return 0;
        }
        if (Game.mode == "sequence")
        {
            // Sequence games require targets in element order: an earlier unclicked target makes
            // this click do nothing during the grace period and lose afterwards.
            for (int i = 0; i < index; i++)
            {
                if (Game.elements[i].kind == "target" && (Mask & (1UL << i)) == 0)
                {
                    if (Elapsed < 0.6f)
                    {
                        return 0;
                    }
                    return Outcome = -1;
                }
            }
        }
        Mask |= 1UL << index;
        // The round is won once every target bit is set; targets at indices 1 and 3 need Mask
        // 0b1010.
        for (int i = 0; i < Game.elements.Length; i++)
        {
            if (Game.elements[i].kind == "target" && (Mask & (1UL << i)) == 0)
            {
                return 0;
            }
        }
        return Outcome = 1;
    }

    public int Step(float dt, float speed, float duration, float inputX, float inputY)
    {
        if (Outcome != 0)
        {
            return 0;
        }
        Elapsed += Mathf.Max(0, dt);
        if (player >= 0)
        {
            AuthorElement p = Game.elements[player];
            // Input longer than 1 is scaled to unit length, so (1, 1) becomes about (0.707, 0.707)
            // and diagonal movement is no faster.
            float length = Mathf.Sqrt(inputX * inputX + inputY * inputY);
            if (length > 1)
            {
                inputX /= length;
                inputY /= length;
            }
            X = Mathf.Clamp(X + inputX * Game.speed * dt, 0, 800 - p.w);
            Y = Mathf.Clamp(Y + inputY * Game.speed * dt, 0, 360 - p.h);
            bool reachedGoal = false;
            // The player itself is included here but never matches, since its kind is neither
            // hazard nor goal.
            for (int i = 0; i < Game.elements.Length; i++)
            {
                AuthorElement other = Game.elements[i];
                (float x, float y) = Position(i, Elapsed, speed);
                if (!AuthoredRules.Overlaps(X, Y, p.w, p.h, x, y, other.w, other.h))
                {
                    continue;
                }
                // A hazard overlap returns immediately, so touching a hazard and a goal in the
                // same step loses.
                if (other.kind == "hazard" && Elapsed >= 0.6f)
                {
                    return Outcome = -1;
                }
                if (other.kind == "goal")
                {
                    reachedGoal = true;
                }
            }
            if (Game.mode == "move" && reachedGoal)
            {
                return Outcome = 1;
            }
        }
        // When time runs out, survive games are won and all other templates are lost.
        if (Elapsed >= duration)
        {
            return Outcome = Game.mode == "survive" ? 1 : -1;
        }
        return 0;
    }
}
