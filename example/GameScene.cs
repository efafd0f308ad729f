// The Game scene as its scene file would hold it. This part: the settings manager (when the game starts here), the player (CharacterController, FPSController,
// PlayerSettings) with its camera, and the HUD canvas; the other parts are in the GameScene.*.cs files.
using UnityEngine;

public static partial class GameScene
{
    public static GameObject Player;
    public static Transform PlayerCamera;
    public static Transform Canvas;

    public static void Build()
    {
        GameSettingsManager settings = Kit.Object("GameSettingsManager").AddComponent<GameSettingsManager>();
        settings.AudioMixer = Kit.Mixer;
        settings.InputActionAsset = Kit.Input;

        Player = Kit.Object("Player", null, Vector3.zero);
        Player.tag = "Player";
        CharacterController controller = Player.AddComponent<CharacterController>();
        controller.height = 2f;
        controller.radius = 0.5f;
        controller.center = new Vector3(0f, 1f, 0f);
        GameObject camera = Kit.Object("Main Camera", Player.transform, new Vector3(0f, 1.6f, 0f));
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        PlayerCamera = camera.transform;
        FPSController fps = Player.AddComponent<FPSController>();
        Kit.Set(fps, "_inputActions", Kit.Input);
        Kit.Set(fps, "_cameraTransform", PlayerCamera);
        Player.AddComponent<PlayerSettings>();

        Canvas = Kit.Ui("HUD", null).transform;

        BuildFight();
        BuildStory();
        BuildEnemies();
    }

    /// <summary>The player's fight, the HUD, the pause menu, scene changes and zones.</summary>
    static partial void BuildFight();

    /// <summary>Interaction, dialogue, quests, the cutscene and the text effects.</summary>
    static partial void BuildStory();

    /// <summary>Enemies, waves, NPCs and the world.</summary>
    static partial void BuildEnemies();
}
