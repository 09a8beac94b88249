/*
 * Tests HookManager.HookConfig, which keeps a hook on a game method applied while its bool config
 * entry is true. Two string hooks on Util.GenerateColoredString are traced as their entries turn
 * on and off. An IL hook that finds no pattern is checked to log an error naming the test and the
 * hooked method. Entry gives each hook its own temporary config file whose entry starts true.
 */
using System;
using System.IO;
using BepInEx.Configuration;
using Lanrania;
using MonoMod.Cil;
using RoR2;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class HookManagerTests
    {
        private static ConfigEntry<bool> Entry(string key) => new ConfigFile(Path.GetTempFileName(), true).Bind("Test", key, true, "");

        [Fact]
        public void HooksChainInOrderAndFollowTheirEntry()
        {
            // Drains earlier output so that later assertions see only this test's text.
            Game.Output();
            ConfigEntry<bool> first = Entry("First"), second = Entry("Second");
            // Both entries start true, so the hooks apply at once, and the first one bound ends up
            // outermost.
            HookManager.HookConfig(first, typeof(Util), nameof(Util.GenerateColoredString),
                new Func<Func<string, Color, string>, string, Color, string>((orig, text, color) => "1(" + orig(text + "a", color) + ")"));
            HookManager.HookConfig(second, typeof(Util), nameof(Util.GenerateColoredString),
                new Func<Func<string, Color, string>, string, Color, string>((orig, text, color) => "2(" + orig(text + "b", color) + ")"));
            // Hook 1 wraps and passes xa to hook 2, which wraps again and passes xab to the
            // original, giving 1(2(<color=#000000>xab</color>)).
            Assert.Equal("1(2(<color=#000000>xab</color>))", Util.GenerateColoredString("x", Color.black));

            // Turning an entry off drops only its wrapper; turning it back on restores that
            // wrapper alone while the other stays off.
            first.Value = false;
            Assert.Equal("2(<color=#000000>xb</color>)", Util.GenerateColoredString("x", Color.black));
            second.Value = false;
            Assert.Equal("<color=#000000>x</color>", Util.GenerateColoredString("x", Color.black));
            first.Value = true;
            Assert.Equal("1(<color=#000000>xa</color>)", Util.GenerateColoredString("x", Color.black));
            // Left off so that the method is unhooked for other tests.
            first.Value = false;
        }

        [Fact]
        public void PatternNotFoundNamesTheHook()
        {
            Game.Output();
            ConfigEntry<bool> entry = Entry("Missing");
            // The IL manipulator finds no load of nosuchfield and logs through LogErrorCaller,
            // whose prefix names the calling test and the hooked Run.IsPickupAvailable.
            HookManager.HookConfig(entry, typeof(Run), nameof(Run.IsPickupAvailable), new Action<ILContext>(il =>
            {
                ILCursor c = new ILCursor(il);
                if (!c.TryGotoNext(x => x.MatchLdfld<Run>("nosuchfield")))
                    Lanrania.log.LogErrorCaller(c, "failed to find nosuchfield");
            }));
            entry.Value = false;
            Assert.Contains("PatternNotFoundNamesTheHook (Run.IsPickupAvailable): failed to find nosuchfield", Game.Output());
            // With the entry off, IsPickupAvailable still answers normally for Gasoline.
            Assert.True(Run.instance.IsPickupAvailable(Game.Pickup("Gasoline")));
        }
    }
}
