// Tests of the Game scene's story part: interaction, dialogue, the NPCs' reactions, the quest, the cutscene, texts and fades.
using System.Linq;
using DialogueSystem.Components;
using DialogueSystem.Core;
using QuestSystem;
using Scripts.Cutscene;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.UI;
using Xunit;

public class StoryTests : SceneTest
{
    /// <summary>The dialogue system's static flag outlives an engine reset: a test left mid-dialogue must not block the next one.</summary>
    private static float Alpha(string name) => Group(name).alpha;

    private static float HeadYaw() => Find("NpcHead").transform.eulerAngles.y;

    private static AdvancedDialogueManager Dialogue => Find("DialogueManager").GetComponent<AdvancedDialogueManager>();

    [Fact]
    public void G10_LookingShowsThePromptInteractPicksUpWithTheArmButNotWithTheSword()
    {
        Restart("Game");
        Run("wait 0.2");
        Assert.True(Find("InteractionPanel").activeSelf);
        Assert.Equal("Поговорить со старейшиной", Text("InteractionText"));

        // The first tap of 1 leaves E unable to take the lantern: the prompt hides but the lantern
        // stays. A second tap of 1 brings the pickup prompt back.
        Run("press <Keyboard>/d\nwait 0.4\nrelease <Keyboard>/d\nwait 0.1\ntap <Keyboard>/1\nwait 0.2\ntap <Keyboard>/e\nwait 0.1");
        Assert.False(Find("InteractionPanel").activeSelf);
        Assert.True(Find("Lantern").activeSelf);

        Run("tap <Keyboard>/1\nwait 0.2");
        Assert.Equal("Подобрать фонарь", Text("InteractionText"));
        Run("tap <Keyboard>/e\nwait 0.05");
        Assert.False(Find("Lantern").activeSelf);
        Assert.Equal("pickup", GameScene.Arm.CurrentAnimationName);
    }

    [Fact]
    public void G11_TalkTypesPausesAtWaitSkipsChoosesAndClosesThenTheNpcRests()
    {
        Restart("Game");
        Run("wait 0.2\ntap <Keyboard>/e\nwait 0.8");
        Assert.True(Find("DialogueWindow").activeSelf);
        Assert.False(Find("InteractionPanel").activeSelf);
        Assert.Equal("Старейшина", Text("SpeakerName"));
        Assert.True(Find("PortraitPanel").activeSelf);
        Assert.Equal("ElderPortrait", Find("Portrait").GetComponent<Image>().sprite.name);
        Assert.Equal("Здравствуй, путник.", Text("DialogueText"));
        // The line stops typing at its pause for at least half a second before it carries on.
        Run("wait 0.5");
        Assert.Equal("Здравствуй, путник.", Text("DialogueText"));
        Run("wait 0.5");
        Assert.StartsWith("Здравствуй, путник. Д", Text("DialogueText"));

        // Space while a line is typing finishes it at once rather than moving to the next node.
        Run("tap <Keyboard>/space\nwait 0.3");
        Assert.Equal("Здравствуй, путник. Давно у нас не было гостей.", Text("DialogueText"));
        Run("tap <Keyboard>/space\nwait 1.5");
        Assert.Equal(new[] { "Помогу", "Не сейчас" }, Find("ChoicesPanel").GetComponentsInChildren<TMP_Text>().Select(t => t.text));

        Run("click ChoiceButton(Clone)\nwait 1");
        Assert.Equal("Игрок", Text("SpeakerName"));
        Assert.Equal("Я найду его.", Text("DialogueText"));
        // Three Space presses run through the closing nodes and close the window.
        Run("tap <Keyboard>/space\nwait 2\ntap <Keyboard>/space\nwait 1\ntap <Keyboard>/space\nwait 0.1");
        Assert.False(Find("DialogueWindow").activeSelf);

        // Within half a second of the end, E opens nothing, because the elder is resting after his
        // dialogue.
        Run("wait 0.5\ntap <Keyboard>/e\nwait 0.2");
        Assert.False(Find("DialogueWindow").activeSelf);
    }

    [Fact]
    public void G12_TheElderWavesLooksAtThePlayerPointsAtTheWellGivesTheQuestAndTurnsBack()
    {
        Restart("Game");
        Run("wait 0.2\ntap <Keyboard>/e\nwait 1");
        Assert.Contains("animator: Wave(trigger x1) Talking=True", Host.Where("Npc"));
        Assert.InRange(HeadYaw(), 160f, 200f);
        // A non-zero pitch means the head has started its nod.
        Assert.NotEqual(0f, Find("NpcHead").transform.localRotation.eulerAngles.x);
        float tilt = 0f;
        // Six samples 0.05 s apart cover 0.3 s of the nod, and the largest tilt is kept.
        for (int i = 0; i < 6; i++)
        {
            Run("wait 0.05");
            // This folds the Euler pitch into -180..180 so a small downward tilt counts as small.
            // For example, 359.2 becomes (539.2 % 360) - 180 = -0.8, so the tilt is 0.8.
            tilt = Mathf.Max(tilt, Mathf.Abs((Find("NpcHead").transform.localRotation.eulerAngles.x + 180f) % 360f - 180f));
        }
        Assert.InRange(tilt, 0.5f, 5f);

        Run("tap <Keyboard>/space\nwait 1");
        // After Space the head looks along world yaw 180, to within one degree.
        Assert.True(Quaternion.Angle(Find("NpcHead").transform.rotation, Quaternion.Euler(0f, 180f, 0f)) < 1f);
        Run("tap <Keyboard>/space\nwait 1.5\nclick ChoiceButton(Clone)\nwait 1\ntap <Keyboard>/space\nwait 1.5");
        Assert.Contains("Point(trigger x1)", Host.Where("Npc"));
        // The head turns towards the well while he points.
        Assert.InRange(HeadYaw(), 10f, 40f);
        Assert.True(QuestManager.Instance.IsQuestActiveById("old_well"));

        Run("wait 0.5\ntap <Keyboard>/space\nwait 1\ntap <Keyboard>/space\nwait 1.5");
        Assert.Contains("Talking=False", Host.Where("Npc"));
        // When the talk ends, the head goes back to its resting yaw of about 90.
        Assert.InRange(HeadYaw(), 85f, 95f);
    }

    [Fact]
    public void G13_TheQuestSlidesInItsMarkerPointsAtTheTargetQuestTogglesAndReachingCompletesIt()
    {
        Restart("Game");
        Run("wait 0.1");
        Find("Npc").GetComponent<QuestGiver>().GiveQuest();
        Run("wait 0.1");
        Transform panel = Find("QuestPanel").transform;
        // Part way through its slide, the panel sits between its start and end.
        Assert.InRange(panel.localPosition.x, -220f, 219f);
        Run("wait 0.5");
        Assert.Equal(220f, panel.localPosition.x, 0.01f);
        Assert.Equal("Старый колодец", Text("QuestTitle"));
        Assert.Equal("Найди старый колодец к северо-востоку от деревни.", Text("QuestDescription"));
        // The target lies to the right of the view, so the marker sits more than 100 px right of
        // the screen centre.
        Assert.True(Find("QuestMarker").transform.position.x > Screen.width / 2f + 100f);

        Run("tap <Keyboard>/j\nwait 0.1");
        Assert.False(Find("QuestPanel").activeSelf);
        Assert.False(Find("QuestMarker").activeSelf);
        Run("tap <Keyboard>/j\nwait 0.1\npress <Keyboard>/d\nwait 0.8\nrelease <Keyboard>/d\nwait 0.1");
        Assert.True(Find("QuestPanel").activeSelf);
        // After walking right, the target is straight ahead and the marker is centred to within 1
        // px.
        Assert.Equal(Screen.width / 2f, Find("QuestMarker").transform.position.x, 1f);

        // Walking forward for 2.2 s reaches the well, and the quest completes on reach.
        Run("press <Keyboard>/w\nwait 2.2\nrelease <Keyboard>/w\nwait 0.3");
        Assert.True(QuestManager.Instance.IsQuestCompleted("old_well"));
        Assert.False(Find("QuestPanel").activeSelf);
        Assert.Equal("Задание выполнено!", Text("QuestCompleteText"));
        Assert.InRange(Alpha("QuestComplete"), 0.3f, 1f);
        Run("wait 3");
        Assert.False(Find("QuestComplete").activeSelf);
    }

    [Fact]
    public void G23_SkipCutsceneTooEarlyIsRefusedLaterJumpsToTheEnd()
    {
        Restart("Game");
        PlayableDirector director = Find("Cutscene").GetComponent<PlayableDirector>();
        Run("wait 0.5\ntap <Keyboard>/enter\nwait 0.1");
        Assert.Equal(PlayState.Playing, director.state);
        // At 0.5 s the skip is refused, because MinTimeBeforeSkip is 1.
        Assert.Contains("Пропуск запрещён (MinTimeBeforeSkip=1", Log);

        Run("wait 1\ntap <Keyboard>/enter\nwait 0.1");
        // A later skip jumps to the last frame, and the director stops there paused.
        Assert.Contains("Пропуск кат-сцены к кадру 6.00 / 6.00", Log);
        Assert.Equal(PlayState.Paused, director.state);
        Assert.False(Find("SkipHint").activeSelf);
    }

    [Fact]
    public void G24_TheSignTypesItselfTheHintFadesAndTheNoteTypesItsPagesInOrder()
    {
        Restart("Game");
        Run("wait 0.5");
        Assert.InRange(Alpha("HintPanel"), 0.5f, 0.9f);
        Run("press <Keyboard>/a\nwait 0.6\nrelease <Keyboard>/a\nwait 0.2");
        Assert.StartsWith("Дер", Text("SignText"));
        // At this point the sign is still typing its text.
        Assert.NotEqual("Деревня Ольховка", Text("SignText"));

        Run("tap <Keyboard>/e\nwait 0.5");
        Assert.StartsWith("День первый", Text("NoteText"));
        Assert.NotEqual("День первый. Колодец высох.", Text("NoteText"));
        Run("wait 1");
        Assert.Equal("День первый. Колодец высох.", Text("NoteText"));
        Assert.Equal("Деревня Ольховка", Text("SignText"));
        Assert.Equal(1f, Alpha("HintPanel"));

        // E starts the second page, and the complete button finishes typing it.
        Run("tap <Keyboard>/e\nwait 0.3\nclick NoteCompleteButton");
        Assert.Equal("День второй. Ночью слышали волков.", Text("NoteText"));
        Run("wait 1\ntap <Keyboard>/e\nwait 1.5");
        Assert.Equal("Последняя страница оборвана.", Text("NoteText"));
        Run("tap <Keyboard>/e\nwait 0.1");
        Assert.False(Find("NotePanel").activeSelf);

        // Walking away hides both the sign and the hint.
        Run("press <Keyboard>/d\nwait 0.6\nrelease <Keyboard>/d\nwait 2.1");
        Assert.False(Find("SignText").activeSelf);
        Assert.False(Find("HintPanel").activeSelf);
    }

    [Fact]
    public void DialogueChoices_ContinueWaitsOnAChoiceTheSecondBranchIsFollowedAndAnEmptyNextEnds()
    {
        Restart("Game");
        Find("Npc").GetComponent<DialogueInteraction>().StartDialogue();
        Run("wait 0.1\ntap <Keyboard>/enter\nwait 0.2\ntap <Keyboard>/space\nwait 0.1\ntap <Keyboard>/space\nwait 2");
        Assert.Equal("ask", Dialogue.CurrentNode.NodeId);

        // This clicks the second choice button, which follows the other branch.
        Run("click ChoiceButton(Clone) 2");
        Assert.Equal("refuse", Dialogue.CurrentNode.NodeId);
        Assert.False(Find("ChoicesPanel").activeSelf);
        Dialogue.EndDialogue();

        var data = ScriptableObject.CreateInstance<DialogueData>();
        // The only choice has no next node, so picking it must end the dialogue and clear the
        // static running flag.
        data.Nodes.Add(new DialogueNode("leave", "Стражник", "?") { NodeType = DialogueNodeType.Choice, Choices = new[] { new DialogueChoice { Text = "Уйти" } } });
        Dialogue.StartDialogue(data);
        Assert.True(DialogueEventManager.IsDialogueRunning);
        Dialogue.MakeChoice(0);
        Assert.False(Dialogue.IsDialogueRunning);
        Assert.False(DialogueEventManager.IsDialogueRunning);
        Assert.False(Find("DialogueWindow").activeSelf);
    }

    [Fact]
    public void DialogueTrigger_TheGuardTalksOnItsKeyOnlyWithinReach()
    {
        Restart("Game");
        DialogueTrigger trigger = Find("Npc2").GetComponent<DialogueTrigger>();
        // Out of reach, E opens nothing.
        Run("press <Keyboard>/a\nwait 0.9\nrelease <Keyboard>/a\ntap <Keyboard>/e\nwait 0.1");
        Assert.False(Find("DialogueWindow").activeSelf);
        // Within reach, E still opens nothing while RequireTriggerEnter is set. Clearing it lets
        // the same press through.
        trigger.RequireTriggerEnter = true;
        Run("press <Keyboard>/w\nwait 1.2\nrelease <Keyboard>/w\ntap <Keyboard>/e\nwait 0.1");
        Assert.False(Find("DialogueWindow").activeSelf);
        trigger.RequireTriggerEnter = false;
        Run("tap <Keyboard>/e\nwait 0.1");
        Assert.True(Find("DialogueWindow").activeSelf);
        Assert.Equal("Стражник", Text("SpeakerName"));

        Dialogue.EndDialogue();
        // Once ResetTrigger has run, the trigger fires again, this time starting from the
        // guard_bye node.
        trigger.ResetTrigger();
        trigger.StartNodeId = "guard_bye";
        Run("tap <Keyboard>/e\nwait 0.1");
        Assert.True(Find("DialogueWindow").activeSelf);
        Assert.True(DialogueEventManager.IsDialogueRunning);
    }

    [Fact]
    public void DialogueNodes_AChoiceWhileTypingTypesOnlyTheNextNode_AContinueBeforeTheAutoAdvanceIsNotSkippedPast()
    {
        Restart("Game");
        Find("Npc").GetComponent<DialogueInteraction>().StartDialogue();
        // The choice is clicked while the question is still typing, so only the next node's text
        // must be typed.
        Run("wait 0.1\ntap <Keyboard>/enter\nwait 0.2\ntap <Keyboard>/space\nwait 0.3\nclick ChoiceButton(Clone)\nwait 1.5");
        Assert.Equal("Я найду его.", Text("DialogueText"));
        Dialogue.EndDialogue();

        var data = ScriptableObject.CreateInstance<DialogueData>();
        data.Nodes.Add(new DialogueNode("one", "Стражник", "Раз.", "two") { AutoAdvanceTime = 1f });
        data.Nodes.Add(new DialogueNode("two", "Стражник", "Два.", "three"));
        data.Nodes.Add(new DialogueNode("three", "Стражник", "Три."));
        Dialogue.StartDialogue(data);
        // Space at 0.7 s, before the 1 s auto-advance, moves to "two". Half a second later the
        // auto-advance must not have carried on to "three".
        Run("wait 0.7\ntap <Keyboard>/space\nwait 0.5");
        Assert.Equal("two", Dialogue.CurrentNode.NodeId);
    }

    [Fact]
    public void Cooldowns_AnObjectInteractsOnceUntilItsCooldownAndTheNpcRestsAfterItsDialogue()
    {
        Restart("Game");
        Run("wait 0.1");
        InteractableObject note = Find("Note").GetComponent<InteractableObject>();
        int count = 0;
        ((UnityEvent)Field(note, "_onInteract")).AddListener(() => count++);
        note.Interact();
        // The second call comes inside the cooldown and is ignored.
        note.Interact();
        Assert.Equal(1, count);
        Run("wait 1.1");
        note.Interact();
        Assert.Equal(2, count);

        DialogueInteraction talk = Find("Npc").GetComponent<DialogueInteraction>();
        talk.StartDialogue();
        Dialogue.EndDialogue();
        // Restarting straight after the end is refused while the NPC rests. After 5.1 s it is
        // allowed.
        talk.StartDialogue();
        Assert.False(Dialogue.IsDialogueRunning);
        Run("wait 5.1");
        talk.StartDialogue();
        Assert.True(Dialogue.IsDialogueRunning);
    }

    [Fact]
    public void QuestCompletion_ById_ByInteractionThere_ByReachOnlyWhenAuto_AndCancel()
    {
        Restart("Game");
        Run("wait 0.1");
        QuestManager quests = QuestManager.Instance;
        QuestData quest = Find("Npc").GetComponent<QuestGiver>().GetQuest();
        quests.StartQuest(quest);
        Run("wait 0.1");
        Assert.False(quests.CompleteQuestById("other"));
        // The player stands away from the target, so completion by interaction fails.
        Assert.False(quests.CompleteQuestByInteraction());
        Assert.True(quests.CompleteQuestById("old_well"));
        Assert.True(quests.IsQuestCompleted("old_well"));

        Kit.Set(quest, "_autoCompleteOnReach", false);
        quests.StartQuest(quest);
        // With auto completion off, standing at the target leaves the quest active. Turning it on
        // completes the quest on the next frame.
        GameScene.Player.transform.position = new Vector3(4f, 0f, 10.5f);
        Run("wait 0.1");
        Assert.True(quests.IsQuestActive);
        Kit.Set(quest, "_autoCompleteOnReach", true);
        Run("wait 0.1");
        Assert.False(quests.IsQuestActive);

        Kit.Set(quest, "_autoCompleteOnReach", false);
        quests.StartQuest(quest);
        // The player still stands at the target, so completion by interaction succeeds.
        Assert.True(quests.CompleteQuestByInteraction());
        quests.StartQuest(quest);
        quests.CancelQuest();
        Assert.Null(quests.CurrentQuest);
        Assert.False(Find("QuestPanel").activeSelf);
    }

    [Fact]
    public void CutsceneSkip_NotAllowedIsRefused_ATargetTimeJumpsThereAndPlaysOn()
    {
        Restart("Game");
        CutsceneSkipper skipper = Find("Cutscene").GetComponent<CutsceneSkipper>();
        PlayableDirector director = skipper.Director;
        int skipped = 0;
        skipper.OnCutsceneSkipped.AddListener(() => skipped++);
        skipper.AllowSkip = false;
        // At 1.2 s the minimum time has passed, so the refusal comes from AllowSkip alone.
        Run("wait 1.2\ntap <Keyboard>/enter");
        Assert.Equal(0, skipped);
        Assert.Contains("Пропуск запрещён (AllowSkip=false)", Log);

        skipper.AllowSkip = true;
        skipper.TargetFrameTime = 4f;
        Run("tap <Keyboard>/enter");
        Assert.Equal(1, skipped);
        Assert.Equal(PlayState.Playing, director.state);
        // A target time makes the skip jump there and keep playing. The rest of the 6 s timeline
        // then runs out and pauses the director.
        Assert.InRange(director.time, 4.0, 4.1);
        Run("wait 2.1");
        Assert.Equal(PlayState.Paused, director.state);
    }

    [Fact]
    public void Typewriters_NextWaitsForTheTyping_ClearStartsOver_TheEndFinishes_ASignTypesAgainWhenEnabled()
    {
        Restart("Game");
        Run("wait 0.1");
        GameObject panel = Find("NotePanel");
        panel.SetActive(true);
        DialogueTypewriter note = panel.GetComponent<DialogueTypewriter>();
        note.ShowText();
        Run("wait 0.3");
        // While a page is still typing, the next-page call does not move on, and typing continues.
        note.ShowNextText();
        Assert.True(note.IsTyping);
        Assert.Equal("День п", Text("NoteText"));
        // Once cleared, the text starts again from the first page.
        note.ClearText();
        Assert.Equal("", Text("NoteText"));
        note.ShowNextText();
        note.CompleteText();
        Assert.Equal("День первый. Колодец высох.", Text("NoteText"));
        note.ShowNextText();
        note.CompleteText();
        note.ShowNextText();
        note.CompleteText();
        // Asking for a page after the last one closes the panel.
        note.ShowNextText();
        Assert.False(panel.activeSelf);

        GameObject sign = Find("SignText");
        sign.SetActive(true);
        Run("wait 2");
        Assert.Equal("Деревня Ольховка", Text("SignText"));
        sign.SetActive(false);
        // Turning the sign off and on again starts its typing afresh.
        sign.SetActive(true);
        Run("wait 0.2");
        Assert.NotEqual("Деревня Ольховка", Text("SignText"));
    }

    [Fact]
    public void Fades_AFadePanelOpensAlongItsCurveAndClosesAtOnce_AFaderFadesInFromHidden()
    {
        Restart("Game");
        Run("wait 0.1");
        FadePanel zone = Find("ZonePanel").GetComponent<FadePanel>();
        zone.Open();
        Run("wait 0.125");
        // The opening curve holds the alpha between 0.1 and 0.2 after 0.125 s.
        Assert.InRange(Alpha("ZonePanel"), 0.1f, 0.2f);
        Run("wait 0.4");
        Assert.Equal(1f, Alpha("ZonePanel"));
        zone.CloseInstant();
        Assert.False(Find("ZonePanel").activeSelf);
        Assert.Equal(0f, Alpha("ZonePanel"));

        // By now the hint has faded out and been turned off, so the fade-in starts from hidden.
        Run("wait 2");
        Assert.False(Find("HintPanel").activeSelf);
        Find("HintPanel").GetComponent<CanvasGroupFader>().FadeIn();
        Run("wait 1");
        Assert.InRange(Alpha("HintPanel"), 0.4f, 0.6f);
        // The group is already interactable while the fade is still under way.
        Assert.True(Find("HintPanel").GetComponent<CanvasGroup>().interactable);
    }
}
