// The Game scene's story part as its scene file would hold it: interaction with the arm's pickup, the dialogue window,
// the elder (dialogue, reactions, quest) and the guard, the quest HUD and its target, the intro cutscene, the note, sign and hints.
using DialogueSystem.Actions;
using DialogueSystem.Components;
using DialogueSystem.Core;
using QuestSystem;
using Scripts.Cutscene;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.UI;

public static partial class GameScene
{
    /// <summary>
    /// Reads Arm and the WeaponSwitcher from BuildFight, so that must have run earlier; interaction
    /// comes first, then dialogue, quest, elder, guard, cutscene, note and sign.
    /// </summary>
    static partial void BuildStory()
    {
        // Взаимодействие: луч из камеры, подсказка, рука подбирает предметы
        GameObject interactionPanel = Kit.Ui("InteractionPanel", Canvas);
        TextMeshProUGUI interactionText = Kit.Text("InteractionText", interactionPanel.transform);
        interactionPanel.SetActive(false);
        ArmInteractionController armInteraction = Player.AddComponent<ArmInteractionController>();
        Kit.Set(armInteraction, "_armAnimator", Arm);
        InteractionManager interaction = Player.AddComponent<InteractionManager>();
        Kit.Set(interaction, "_inputActions", Kit.Input);
        Kit.Set(interaction, "_playerCamera", PlayerCamera);
        Kit.Set(interaction, "_weaponSwitcher", Player.GetComponent<WeaponSwitcher>());
        interaction.InteractionPanel = interactionPanel;
        Kit.Set(interaction, "_interactionText", interactionText);
        // One UnityEvent carries each interacted object to ArmInteractionController.InteractWith,
        // so the arm reacts to every interaction the manager reports.
        var interacted = new UnityEvent<InteractableObject>();
        interacted.AddListener(armInteraction.InteractWith);
        Kit.Set(interaction, "_onObjectInteracted", interacted);

        GameObject lantern = StoryBox("Lantern", new Vector3(2f, 1.5f, 2.5f), new Vector3(0.4f, 0.4f, 0.4f));
        // The lantern is the only pickup here (canPickup true), and its listener deactivates it;
        // the elder and note pass false.
        StoryInteractable(lantern, "Подобрать фонарь", true, () => lantern.SetActive(false));

        AdvancedDialogueManager dialogue = BuildDialogueWindow();
        // The well's transform is shared: the quest uses it as target and the elder looks at it on
        // the "quest" line.
        Transform well = Kit.Object("OldWell", null, new Vector3(4f, 0f, 12f)).transform;
        // BuildQuest runs before BuildElder because the elder's QuestGiver needs the quest data it
        // returns.
        BuildElder(dialogue, BuildQuest(well), well);
        BuildGuard(dialogue);
        BuildCutscene();
        BuildNoteAndSign();
    }

    private static AdvancedDialogueManager BuildDialogueWindow()
    {
        // Окно диалога: имя, портрет, текст с печатью, варианты ответа
        GameObject window = Kit.Ui("DialogueWindow", Canvas);
        TextMeshProUGUI speaker = Kit.Text("SpeakerName", window.transform);
        GameObject portraitPanel = Kit.Ui("PortraitPanel", window.transform);
        Image portrait = Kit.Image("Portrait", portraitPanel.transform);
        TextMeshProUGUI message = Kit.Text("DialogueText", window.transform);
        GameObject choices = Kit.Ui("ChoicesPanel", window.transform);
        // Choices, portrait and the window itself all start inactive; the manager receives
        // references to them.
        choices.SetActive(false);
        portraitPanel.SetActive(false);
        window.SetActive(false);

        GameObject choiceButton = Host.Prefab("ChoiceButton");
        choiceButton.AddComponent<Image>();
        choiceButton.AddComponent<Button>();
        Kit.Text("ChoiceButtonText", choiceButton.transform);
        choiceButton.AddComponent<DialogueChoiceButton>();

        // The input references live in a ScriptableObject made in memory, holding the continue and
        // typewriter-skip actions.
        var input = ScriptableObject.CreateInstance<DialogueInputReferences>();
        input.ContinueAction = Kit.Action("UI/Continue");
        input.SkipTypewriterAction = Kit.Action("UI/SkipTypewriter");

        GameObject system = Kit.Object("DialogueManager");
        AudioSource audio = system.AddComponent<AudioSource>();
        // playOnAwake is off so the typewriter source stays silent until something plays through
        // it.
        audio.playOnAwake = false;
        AdvancedDialogueManager manager = system.AddComponent<AdvancedDialogueManager>();
        manager.DialogueWindow = window;
        manager.SpeakerNameText = speaker;
        manager.MessageText = message;
        manager.PortraitPanel = portraitPanel;
        manager.SpeakerPortrait = portrait;
        manager.ChoicesPanel = choices;
        manager.ChoiceButtonsParent = choices.transform;
        manager.ChoiceButtonPrefab = choiceButton;
        manager.TypewriterAudioSource = audio;
        // 441 samples at 44100 Hz make a 0.01 s click; the completion and choice sounds are 4410
        // samples, 0.1 s.
        manager.DefaultTypewriterSound = AudioClip.Create("TypeClick", 441, 1, 44100, false);
        manager.MessageCompleteSound = AudioClip.Create("MessageDone", 4410, 1, 44100, false);
        manager.ChoiceSelectSound = AudioClip.Create("ChoiceSelect", 4410, 1, 44100, false);
        manager.InputReferences = input;
        return manager;
    }

    private static QuestData BuildQuest(Transform well)
    {
        // Задание с целью у старого колодца: данные, менеджер и интерфейс
        var quest = ScriptableObject.CreateInstance<QuestData>();
        quest.name = "OldWellQuest";
        Kit.Set(quest, "_questId", "old_well");
        Kit.Set(quest, "_questTitle", "Старый колодец");
        Kit.Set(quest, "_questDescription", "Найди старый колодец к северо-востоку от деревни.");
        Kit.Set(quest, "_targetTransform", well);
        // With _autoCompleteOnReach on, coming within the 2-unit _completionRadius of the well is
        // set to complete it.
        Kit.Set(quest, "_completionRadius", 2f);
        Kit.Set(quest, "_autoCompleteOnReach", true);

        QuestUI ui = Kit.Ui("QuestHud", Canvas).AddComponent<QuestUI>();
        GameObject panel = Kit.Ui("QuestPanel", ui.transform);
        ((RectTransform)panel.transform).anchoredPosition = new Vector2(220f, -60f);
        Kit.Set(ui, "_questPanel", panel);
        Kit.Set(ui, "_questTitleText", Kit.Text("QuestTitle", panel.transform));
        Kit.Set(ui, "_questDescriptionText", Kit.Text("QuestDescription", panel.transform));
        Kit.Set(ui, "_markerImage", (RectTransform)Kit.Image("QuestMarker", ui.transform, new Sprite("QuestMarkerIcon")).transform);
        Kit.Set(ui, "_playerCamera", PlayerCamera.GetComponent<Camera>());
        Kit.Set(ui, "_inputActions", Kit.Input);
        CanvasGroup complete = Kit.Window("QuestComplete", ui.transform, false);
        Kit.Set(ui, "_completionNotification", complete.gameObject);
        Kit.Set(ui, "_completionText", Kit.Text("QuestCompleteText", complete.transform));
        panel.SetActive(false);

        QuestManager manager = Kit.Object("QuestManager").AddComponent<QuestManager>();
        Kit.Set(manager, "_playerTransform", Player.transform);
        Kit.Set(manager, "_questUI", ui);
        return quest;
    }

    private static void BuildElder(AdvancedDialogueManager manager, QuestData quest, Transform well)
    {
        // Старейшина прямо перед игроком: смотрит на восток, разговор по E, реакции на реплики, выдаёт задание
        GameObject elder = StoryBox("Npc", new Vector3(0f, 0f, 3f), new Vector3(0.8f, 2f, 0.8f), new Vector3(0f, 1f, 0f));
        // A 90° yaw turns the elder to face +x, east.
        elder.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        QuestGiver questGiver = elder.AddComponent<QuestGiver>();
        Kit.Set(questGiver, "_quest", quest);
        Animator animator = elder.AddComponent<Animator>();
        GameObject head = Kit.Object("NpcHead", elder.transform, new Vector3(0f, 1.7f, 0f));
        DialogueCharacterHead characterHead = head.AddComponent<DialogueCharacterHead>();
        // The head's SpeakerName matches the node speakers and the first participant,
        // "Старейшина".
        characterHead.SpeakerName = "Старейшина";

        var data = ScriptableObject.CreateInstance<DialogueData>();
        data.name = "ElderDialogue";
        data.StartNodeId = "greet";
        data.Participants.Add(new DialogueParticipant { Name = "Старейшина", Portrait = new Sprite("ElderPortrait") });
        data.Participants.Add(new DialogueParticipant { Name = "Игрок", Portrait = new Sprite("PlayerPortrait") });
        // Each node is (id, speaker, text, next id); the flow is greet → ask, where the choice
        // leads to accept → quest → bye or to refuse → bye.
        data.Nodes.Add(new DialogueNode("greet", "Старейшина", "Здравствуй, путник.<wait> Давно у нас не было гостей.", "ask"));
        DialogueNode ask = new DialogueNode("ask", "Старейшина", "Поможешь нам найти старый колодец?");
        ask.NodeType = DialogueNodeType.Choice;
        ask.Choices = new[]
        {
            new DialogueChoice { Text = "Помогу", NextNodeId = "accept" },
            new DialogueChoice { Text = "Не сейчас", NextNodeId = "refuse" },
        };
        data.Nodes.Add(ask);
        data.Nodes.Add(new DialogueNode("accept", "Игрок", "Я найду его.", "quest"));
        data.Nodes.Add(new DialogueNode("quest", "Старейшина", "Он на северо-востоке, за большим камнем.", "bye"));
        data.Nodes.Add(new DialogueNode("refuse", "Старейшина", "Жаль. Возвращайся, если передумаешь.", "bye"));
        // bye has no next id and is marked End, so every path closes on it.
        data.Nodes.Add(new DialogueNode("bye", "Старейшина", "Удачи.") { NodeType = DialogueNodeType.End });

        DialogueInteraction talk = elder.AddComponent<DialogueInteraction>();
        talk.Dialogue = data;
        talk.DialogueManager = manager;
        // The elder waits a 5 s cooldown after a dialogue before talking again.
        talk.CooldownAfterDialogue = 5f;
        // The elder is talked to through an InteractableObject with a non-pickup prompt whose
        // listener calls StartDialogue.
        StoryInteractable(elder, "Поговорить со старейшиной", false, talk.StartDialogue);

        DialogueCharacterActions actions = elder.AddComponent<DialogueCharacterActions>();
        actions.DialogueManager = manager;
        actions.CharacterHead = characterHead;
        actions.Animator = animator;
        // Actions match by NodeId: greet waves, sets Talking and faces the camera; quest points at
        // the well and calls GiveQuest; bye clears Talking. On the refuse path the quest node is
        // never reached, so GiveQuest does not run and the elder does not point.
        actions.Actions = new[]
        {
            new DialogueMessageAction { NodeId = "greet", AnimationTrigger = "Wave", BoolParameter = "Talking", BoolValue = true, LookAtTarget = PlayerCamera },
            new DialogueMessageAction { NodeId = "quest", AnimationTrigger = "Point", LookAtTarget = well, OnExecute = Kit.Event(questGiver.GiveQuest) },
            new DialogueMessageAction { NodeId = "bye", BoolParameter = "Talking", BoolValue = false, LookAtTarget = PlayerCamera },
        };
    }

    /// <summary>
    /// The guard talks through DialogueTrigger with its own E key and 3-unit distance, not through
    /// an InteractableObject like the elder.
    /// </summary>
    private static void BuildGuard(AdvancedDialogueManager manager)
    {
        // Стражник слева: заговаривает по своей клавише, когда игрок рядом
        GameObject guard = StoryBox("Npc2", new Vector3(-4.5f, 0f, 8.5f), new Vector3(0.8f, 2f, 0.8f), new Vector3(0f, 1f, 0f));
        // Yaw 180 turns the guard to face -z, south.
        guard.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        // Two nodes, guard_stop leading to guard_bye (End), with a single participant.
        var data = ScriptableObject.CreateInstance<DialogueData>();
        data.name = "GuardDialogue";
        data.Participants.Add(new DialogueParticipant { Name = "Стражник", Portrait = new Sprite("GuardPortrait") });
        data.Nodes.Add(new DialogueNode("guard_stop", "Стражник", "Стой! За деревней бродят волки.", "guard_bye"));
        data.Nodes.Add(new DialogueNode("guard_bye", "Стражник", "Будь осторожен.") { NodeType = DialogueNodeType.End });
        DialogueTrigger trigger = guard.AddComponent<DialogueTrigger>();
        trigger.Dialogue = data;
        trigger.InteractionKey = KeyCode.E;
        trigger.MaxInteractionDistance = 3f;
        trigger.DialogueManager = manager;
        trigger.Player = Player.transform;
    }

    private static void BuildCutscene()
    {
        // Вступительная кат-сцена: играет сразу, пропуск не раньше чем через секунду
        TextMeshProUGUI skipHint = Kit.Text("SkipHint", Canvas, "Enter — пропустить заставку");
        GameObject cutscene = Kit.Object("Cutscene");
        PlayableDirector director = cutscene.AddComponent<PlayableDirector>();
        // The 6.0 s timeline plays on awake, with the skip hint shown meanwhile.
        director.playableAsset = new PlayableAsset("IntroTimeline", 6.0);
        director.playOnAwake = true;
        CutsceneSkipper skipper = cutscene.AddComponent<CutsceneSkipper>();
        skipper.Director = director;
        skipper.SkipCutsceneAction = Kit.Action("UI/SkipCutscene");
        // Skip input is refused for the first 1 s.
        skipper.MinTimeBeforeSkip = 1f;
        skipper.OnCutsceneSkipped.AddListener(() => skipHint.gameObject.SetActive(false));
        // The hint hides on both endings, a reported skip or the director's stopped event;
        // SetActive(false) on an already inactive object changes nothing.
        director.stopped += d => skipHint.gameObject.SetActive(false);
    }

    private static void BuildNoteAndSign()
    {
        // Записка слева: читается по E, страницы печатаются по очереди
        GameObject notePanel = Kit.Ui("NotePanel", Canvas);
        TextMeshProUGUI noteText = Kit.Text("NoteText", notePanel.transform);
        DialogueTypewriter typewriter = notePanel.AddComponent<DialogueTypewriter>();
        typewriter.TextField = noteText;
        // Three pages; at 30 characters per second the 27-character first page takes 0.9 s.
        typewriter.Texts = new[] { "День первый. Колодец высох.", "День второй. Ночью слышали волков.", "Последняя страница оборвана." };
        typewriter.CharsPerSecond = 30f;
        typewriter.TypewriterAudioSource = notePanel.AddComponent<AudioSource>();
        typewriter.TypewriterSound = AudioClip.Create("PaperScratch", 441, 1, 44100, false);
        typewriter.OnDialogueFinished.AddListener(typewriter.ClearText);
        // Finishing the last page clears the text and hides the panel; the close button repeats
        // both steps by hand.
        typewriter.OnDialogueFinished.AddListener(() => notePanel.SetActive(false));
        Kit.Button("NoteCompleteButton", notePanel.transform, "Показать всё", typewriter.CompleteText);
        // Kit.Button returns the Button, so a second onClick listener hides the panel after
        // ClearText.
        Kit.Button("NoteCloseButton", notePanel.transform, "Закрыть", typewriter.ClearText).onClick.AddListener(() => notePanel.SetActive(false));
        notePanel.SetActive(false);
        GameObject note = StoryBox("Note", new Vector3(-3f, 1.3f, 2.5f), new Vector3(0.6f, 0.8f, 0.2f));
        // The actions are listed panel-first, so the panel is active before ShowNextText writes
        // the next page.
        StoryInteractable(note, "Прочитать записку", false, () => notePanel.SetActive(true), typewriter.ShowNextText);

        // Табличка у дороги: текст печатается сам, когда игрок подходит; подсказка появляется и гаснет
        GameObject sign = Kit.Object("VillageSign", null, new Vector3(-5f, 0f, 2f));
        // The sign faces -z; its canvas sits 1.8 above the sign's base.
        sign.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        GameObject signCanvas = Kit.Ui("VillageSignCanvas", sign.transform);
        signCanvas.transform.localPosition = new Vector3(0f, 1.8f, 0f);
        TextMeshProUGUI signText = Kit.Text("SignText", signCanvas.transform);
        SimpleTypewriter signTypewriter = signText.gameObject.AddComponent<SimpleTypewriter>();
        signTypewriter.TextField = signText;
        signTypewriter.TextToType = "Деревня Ольховка";
        // At 20 characters per second the 16-character sign text takes 0.8 s.
        signTypewriter.CharsPerSecond = 20f;
        // The sign text starts inactive and is switched on only by SignZone.
        signText.gameObject.SetActive(false);

        CanvasGroup hint = Kit.Window("HintPanel", Canvas);
        Kit.Text("HintText", hint.transform, "E — взаимодействовать, J — задание");
        CanvasGroupFader hintFader = hint.gameObject.AddComponent<CanvasGroupFader>();
        // _canvasGroup is a public field set directly, while the 2 s fadeDuration goes through
        // Kit.Set.
        hintFader._canvasGroup = hint;
        Kit.Set(hintFader, "fadeDuration", 2f);

        GameObject zone = Kit.Object("SignZone", null, new Vector3(-3.5f, 1f, 1.5f));
        BoxCollider zoneBox = zone.AddComponent<BoxCollider>();
        zoneBox.isTrigger = true;
        // The box spans x -5..-2, y -0.7..2.7 and z -0.5..3.5, enclosing the note at (-3, 1.3,
        // 2.5) and reaching the sign's x of -5.
        zoneBox.size = new Vector3(3f, 3.4f, 4f);
        TriggerEvent zoneEvent = zone.AddComponent<TriggerEvent>();
        // oneTimeOnly false lets the zone fire on every entry and exit.
        Kit.Set(zoneEvent, "oneTimeOnly", false);
        Kit.Set(zoneEvent, "onTriggerEnterEvent", Kit.Event(() => signText.gameObject.SetActive(true), hintFader.FadeIn));
        // Exit mirrors entry: sign text off and hint faded out.
        Kit.Set(zoneEvent, "onTriggerExitEvent", Kit.Event(() => signText.gameObject.SetActive(false), hintFader.FadeOut));
    }

    /// <summary>An object with a box collider (the shape's centre local to it, at its middle by default).</summary>
    private static GameObject StoryBox(string name, Vector3 position, Vector3 size, Vector3? center = null)
    {
        GameObject go = Kit.Object(name, null, position);
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = size;
        // With no centre given the box is centred on the object; the elder and guard pass (0, 1,
        // 0) so their 2-tall box spans 0 to 2 above their base.
        box.center = center ?? Vector3.zero;
        return go;
    }

    /// <summary>Adds an InteractableObject with its prompt, pickup flag and event listeners.</summary>
    private static void StoryInteractable(GameObject go, string prompt, bool canPickup, params UnityAction[] onInteract)
    {
        InteractableObject interactable = go.AddComponent<InteractableObject>();
        Kit.Set(interactable, "_interactionText", prompt);
        Kit.Set(interactable, "_canPickup", canPickup);
        // Every action passed is wrapped into one _onInteract event; the note passes two, the
        // lantern and elder one each.
        Kit.Set(interactable, "_onInteract", Kit.Event(onInteract));
    }
}
