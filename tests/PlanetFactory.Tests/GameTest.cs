using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using ZenleVia.PlanetFactory.Example;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenleVia.PlanetFactory.Tests
{
    /// <summary>
    /// Each test starts on an empty world with its own PlayerPrefs folder, and may boot and host the game as the
    /// example does. Logged errors and exceptions are collected.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly List<string> Errors = new();
        protected readonly List<string> Logs = new();

        protected GameTest()
        {
            EngineLoop.Reset();
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "pf-tests", Guid.NewGuid().ToString("N"));
            Application.logMessageReceived += OnLog;
        }

        public virtual void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            EngineLoop.Reset();
        }

        void OnLog(string condition, string stackTrace, LogType type)
        {
            Logs.Add(condition);
            if (type is LogType.Error or LogType.Exception) Errors.Add(condition);
        }

        /// <summary>Boots as the example does and steps until the game scene is up.</summary>
        protected static void Boot()
        {
            GameHost.Boot();
            Assert.True(GameHost.StepUntil(() => GameHost.GameSceneUp), "game scene did not open");
        }

        /// <summary>Boots and hosts as the menu's Host button does, until the local player is ready.</summary>
        protected static NetworkPlayer BootAndHost()
        {
            Boot();
            GameHost.Start(server: false);
            Assert.True(GameHost.StepUntil(() => PlayerManager.Instance.GetLocalPlayer() != null), "local player not ready");
            return PlayerManager.Instance.GetLocalPlayer();
        }

        protected static void Step(int frames = 1) => EngineLoop.Step(frames);

        // The point of the planet's collider under the tile's centre: where the tile shows as hovered.
        protected static Vector3 Aim(HexSphere.Tiles.HexTile t) =>
            t.Planet.transform.position + t.Normal * t.Planet.GetComponent<SphereCollider>().radius * t.Planet.transform.lossyScale.x;
    }
}
