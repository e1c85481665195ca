using System.Linq;
using UnityEngine;
using Xunit;

public class RaceTests {
    [Fact]
    public void GameStartMakesOneLastingMasterWithEightRacers() {
        GameController gc = Game.Boot();
        Assert.Same(gc.gameObject, GameController.Master);
        Assert.False(GameController.racer[0].isAI);
        Assert.All(GameController.racer.Skip(1), r => Assert.True(r.isAI));
        Assert.Equal(8, GameController.racer.Select(r => r.characterID).Distinct().Count());
        Assert.All(GameController.racer, r => Assert.InRange(r.kartID, 0, 8));
        Assert.Equal(0.9f * 1.26f, GameController.racer[1].cpuBias, 5);
        Assert.Equal(new byte[] { 0, 1, 2, 3, 0, 1, 2, 3 }, GameController.racer.Select(r => r.controlScheme));
        Assert.True(GameController.musicEnabled && MinimapDrawer.drawMinimap && !GameController.mute);

        AudioSource music = gc.GetComponent<AudioSource>();
        Assert.False(music.isPlaying);
        Game.Run(2);
        Assert.True(music.isPlaying);

        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        Engine.Frame(Game.Step);
        Assert.Single(Object.FindObjectsOfType<GameController>());
        Assert.Same(gc, GameController.MasterGC);
    }
}
