/*
 * Checks that creating a World and loading a scene leaves the plug-in with its default settings,
 * logs its Harmony patch count and listener setup, and leaves a single runtime object in the
 * scene.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace PlatformZero.Tests;

public class LoadTests {
    [Fact]
    public void LoadingBindsSettingsPatchesListensAndAttachesOneRuntime() {
        _ = new World();
        SceneManager.LoadScene("Second");
        var state = Plugin.Instance;
        Assert.True(state.AdaptiveWeight.Value && state.ProgressionLoot.Value && state.AbundantScrap.Value);
        Assert.Equal(0.16f, state.AmbientVolume.Value);
        state.AmbientVolume.Value = 0.9f;
        Assert.Equal(0.5f, state.AmbientVolume.Value);
        state.AmbientVolume.Value = 0.16f;
        Assert.Contains("installed Harmony patches=11;", Host.Log);
        Assert.Contains("registration listeners attached", Host.Log);
        // Only one RuntimeDriver may exist after the load, so loading a scene must not add a
        // second one.
        var runtime = Object.FindObjectsOfType<RuntimeDriver>();
        Assert.Single(runtime);
        Assert.Equal("Platform Zero Runtime", runtime[0].gameObject.name);
    }
}
