// Stand-in for Rewired (input library): InputMapper, which listens for the next pressed element and binds it to an action.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public sealed class InputMapper
    {
        public enum Status { Idle, Listening, Error }
        public enum ConflictResponse { Cancel, Replace, Add, Ignore }

        public class Context
        {
            public int actionId = -1;
            public string actionName
            {
                get => ReInput.mapping.GetAction(actionId)?.name;
                set => actionId = ReInput.mapping.GetActionId(value);
            }
            public ControllerMap controllerMap;
            public AxisRange actionRange = AxisRange.Full;
            public ActionElementMap actionElementMapToReplace;
        }

        /// <summary>
        /// These options have no timeout, so listening here lasts until an allowed element is
        /// pressed, Escape is pressed, a conflict is answered with Cancel, or Stop is called.
        /// Rewired's InputMapper options also carry a timeout, after which mapping stops on its
        /// own.
        /// </summary>
        public class Options
        {
            public bool allowKeyboardKeysWithModifiers = true;
            public bool checkForConflicts = true;
            public bool checkForConflictsWithAllPlayers = true;
            public ConflictResponse defaultActionWhenConflictFound = ConflictResponse.Replace;
            public Func<ControllerPollingInfo, bool> isElementAllowedCallback;
        }

        public class ConflictFoundEventData
        {
            public InputMapper inputMapper;
            public ElementAssignment assignment;
            public IList<ElementAssignmentConflictInfo> conflicts;
            public Action<ConflictResponse> responseCallback;
        }

        public class InputMappedEventData
        {
            public InputMapper inputMapper;
            public ActionElementMap actionElementMap;
        }

        public class StoppedEventData { public InputMapper inputMapper; }

        static InputMapper s_Default;
        static readonly List<InputMapper> s_Active = new List<InputMapper>();
        static GameObject s_Runner;

        public static InputMapper Default => s_Default ??= new InputMapper();

        public event Action<InputMappedEventData> InputMappedEvent;
        public event Action<ConflictFoundEventData> ConflictFoundEvent;
        public event Action<StoppedEventData> StoppedEvent;

        public Options options { get; set; } = new Options();
        public Status status { get; private set; }
        public Context context { get; private set; }

        int startFrame;
        bool awaitingResponse;

        internal static void ResetAll()
        {
            s_Default = null;
            s_Active.Clear();
        }

        public void RemoveAllEventListeners()
        {
            InputMappedEvent = null;
            ConflictFoundEvent = null;
            StoppedEvent = null;
        }

        public bool Start(Context mappingContext)
        {
            if (status == Status.Listening) Stop();
            if (mappingContext?.controllerMap == null || ReInput.mapping.GetAction(mappingContext.actionId) == null)
            {
                status = Status.Error;
                return false;
            }
            context = mappingContext;
            status = Status.Listening;
            startFrame = Time.frameCount;
            awaitingResponse = false;
            if (!s_Active.Contains(this)) s_Active.Add(this);
            // Rewired polls from its own update loop: a hidden behaviour does it here.
            if (s_Runner == null)
            {
                s_Runner = new GameObject("Rewired InputMapper");
                s_Runner.AddComponent<InputMapperRunner>();
                UnityEngine.Object.DontDestroyOnLoad(s_Runner);
            }
            return true;
        }

        public void Stop()
        {
            if (status == Status.Idle) return;
            status = Status.Idle;
            s_Active.Remove(this);
            StoppedEvent?.Invoke(new StoppedEventData { inputMapper = this });
        }

        internal static void UpdateAll()
        {
            foreach (var m in s_Active.ToArray()) m.Update();
        }

        void Update()
        {
            if (status != Status.Listening || awaitingResponse || Time.frameCount <= startFrame) return;
            var map = context.controllerMap;
            var info = ReInput.controllers.PollControllerForFirstElementDown(map.controllerType, map.controllerId);
            bool allowed = info.success && Allowed(info);
            if (Input.GetKeyDown(KeyCode.Escape) && !(allowed && info.keyboardKey == KeyCode.Escape))
            {
                Stop();
                return;
            }
            if (!allowed) return;
            var assignment = new ElementAssignment
            {
                type = info.elementType,
                elementIdentifierId = info.elementIdentifierId,
                keyboardKey = info.keyboardKey,
                actionId = context.actionId,
                elementMapId = context.actionElementMapToReplace?.id ?? -1,
                axisRange = info.elementType == ControllerElementType.Axis && context.actionRange == AxisRange.Full ? AxisRange.Full
                    : info.axisPole == Pole.Negative ? AxisRange.Negative : AxisRange.Positive,
                axisContribution = context.actionRange == AxisRange.Negative ? Pole.Negative : Pole.Positive,
                invert = info.elementType == ControllerElementType.Axis && context.actionRange == AxisRange.Full && info.axisPole == Pole.Negative,
            };
            var conflicts = options.checkForConflicts ? FindConflicts(assignment) : new List<ElementAssignmentConflictInfo>();
            if (conflicts.Count == 0)
            {
                Finish(assignment, conflicts, ConflictResponse.Add);
                return;
            }
            if (ConflictFoundEvent == null)
            {
                Respond(assignment, conflicts, options.defaultActionWhenConflictFound);
                return;
            }
            awaitingResponse = true;
            ConflictFoundEvent.Invoke(new ConflictFoundEventData
            {
                inputMapper = this, assignment = assignment, conflicts = conflicts,
                responseCallback = r => Respond(assignment, conflicts, r)
            });
        }

        bool Allowed(ControllerPollingInfo info)
        {
            if (info.controllerType == ControllerType.Keyboard && !options.allowKeyboardKeysWithModifiers && ModifierHeld(info.keyboardKey)) return false;
            return options.isElementAllowedCallback == null || options.isElementAllowedCallback(info);
        }

        static bool ModifierHeld(KeyCode pressed)
        {
            var mods = new[] { KeyCode.LeftShift, KeyCode.RightShift, KeyCode.LeftControl, KeyCode.RightControl, KeyCode.LeftAlt, KeyCode.RightAlt };
            return mods.Any(k => k != pressed && Input.GetKey(k));
        }

        // Element maps elsewhere (same controller, same map category) that already use the pressed element.
        List<ElementAssignmentConflictInfo> FindConflicts(ElementAssignment a)
        {
            var own = context.controllerMap;
            var result = new List<ElementAssignmentConflictInfo>();
            foreach (var player in ReInput.players.AllPlayers)
            {
                if (player.id != own.playerId && !options.checkForConflictsWithAllPlayers) continue;
                foreach (var map in player.controllers.maps.GetMaps(own.controllerType, own.controllerId).Where(m => m.categoryId == own.categoryId))
                    foreach (var aem in map.ElementMapsWithElement(a))
                        if (aem != context.actionElementMapToReplace)
                            result.Add(new ElementAssignmentConflictInfo
                            {
                                playerId = player.id, controllerType = map.controllerType, controllerId = map.controllerId,
                                controllerMapId = map.id, elementMap = aem
                            });
            }
            return result;
        }

        void Respond(ElementAssignment assignment, List<ElementAssignmentConflictInfo> conflicts, ConflictResponse response)
        {
            if (status != Status.Listening) return;
            awaitingResponse = false;
            switch (response)
            {
                case ConflictResponse.Cancel: Stop(); break;
                case ConflictResponse.Ignore: break;
                default: Finish(assignment, conflicts, response); break;
            }
        }

        void Finish(ElementAssignment assignment, List<ElementAssignmentConflictInfo> conflicts, ConflictResponse response)
        {
            if (response == ConflictResponse.Replace)
                foreach (var c in conflicts) c.elementMap.controllerMap.DeleteElementMap(c.elementMap.id);
            var map = context.controllerMap;
            if (!map.ReplaceOrCreateElementMap(assignment))
            {
                status = Status.Error;
                s_Active.Remove(this);
                return;
            }
            var aem = map.GetElementMap(assignment.elementMapId) ?? map.AllMaps.Last();
            status = Status.Idle;
            s_Active.Remove(this);
            InputMappedEvent?.Invoke(new InputMappedEventData { inputMapper = this, actionElementMap = aem });
            StoppedEvent?.Invoke(new StoppedEventData { inputMapper = this });
        }
    }

    // Runs the listening InputMappers once per frame.
    internal sealed class InputMapperRunner : MonoBehaviour
    {
        void Update() => InputMapper.UpdateAll();
    }
}
