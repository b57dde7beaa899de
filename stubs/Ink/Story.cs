// Stand-in for inkle's ink runtime (Ink.Runtime): not ink's code, and it does not read compiled ink.
// It plays a story from a simple JSON of its own (README, "The story format"): text lines with tags,
// variable sets, external function calls, choices, labels, diverts and an end.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Ink.Runtime
{
    public class Choice
    {
        public string text { get; internal set; }
        public int index { get; internal set; }
        internal string divert;
    }

    public class Story
    {
        public delegate void VariableObserver(string variableName, object newValue);

        readonly JsonElement[] content;
        readonly Dictionary<string, Delegate> functions = new Dictionary<string, Delegate>();
        readonly Dictionary<string, List<VariableObserver>> observers = new Dictionary<string, List<VariableObserver>>();
        internal readonly Dictionary<string, object> variables = new Dictionary<string, object>();
        internal int place;

        public List<string> globalTags { get; private set; }
        public List<string> currentTags { get; internal set; }
        public List<Choice> currentChoices { get; private set; }
        public List<string> currentErrors { get; private set; }
        public bool hasError { get { return currentErrors.Count > 0; } }
        public bool canContinue { get; private set; }
        public StoryState state { get; private set; }
        public VariablesState variablesState { get; private set; }
        public string currentText { get { return state.outputStream.Count > 0 ? state.outputStream[state.outputStream.Count - 1] : null; } }

        public Story(string jsonString)
        {
            var root = JsonDocument.Parse(jsonString).RootElement.Clone();
            content = root.GetProperty("content").EnumerateArray().ToArray();
            globalTags = Strings(root, "globalTags");
            if (root.TryGetProperty("variables", out var vars))
                foreach (var v in vars.EnumerateObject()) variables[v.Name] = Value(v.Value);
            currentTags = new List<string>();
            currentErrors = new List<string>();
            state = new StoryState(this);
            variablesState = new VariablesState(this);
            LookAhead();
        }

        static List<string> Strings(JsonElement item, string name)
        {
            return item.TryGetProperty(name, out var list) ? list.EnumerateArray().Select(e => e.GetString()).ToList() : new List<string>();
        }

        internal static object Value(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Number: return e.GetInt32();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return e.GetString();
            }
        }

        static string Kind(JsonElement item)
        {
            foreach (var kind in new[] { "text", "set", "call", "choices", "label", "divert", "end" })
                if (item.TryGetProperty(kind, out _)) return kind;
            return null;
        }

        int Label(string name)
        {
            int index = Array.FindIndex(content, i => Kind(i) == "label" && i.GetProperty("label").GetString() == name);
            if (index < 0) throw new StoryException("Divert target not found: " + name);
            return index;
        }

        /// <summary>Runs items up to the next line of text and returns it with its newline.</summary>
        public string Continue()
        {
            if (!canContinue) throw new StoryException("Can't continue - should check canContinue before calling Continue");
            currentTags = new List<string>();
            string line = string.Empty;
            try
            {
                while (place < content.Length)
                {
                    var item = content[place];
                    string kind = Kind(item);
                    if (kind == "choices" || kind == "end") break;
                    place++;
                    if (kind == "set")
                        foreach (var v in item.GetProperty("set").EnumerateObject()) Assign(v.Name, Value(v.Value));
                    else if (kind == "call") Call(item);
                    else if (kind == "divert") place = Label(item.GetProperty("divert").GetString());
                    else if (kind == "text")
                    {
                        line = Regex.Replace(item.GetProperty("text").GetString(), @"\{(\w+)\}",
                            m => variables.TryGetValue(m.Groups[1].Value, out var value) ? Convert.ToString(value) : m.Value) + "\n";
                        currentTags = Strings(item, "tags");
                        break;
                    }
                }
                state.outputStream = new List<string> { line };
                LookAhead();
            }
            catch (StoryException e)
            {
                Fail(e.Message);
            }
            return line;
        }

        void Call(JsonElement item)
        {
            string name = item.GetProperty("call").GetString();
            if (!functions.TryGetValue(name, out var function)) throw new StoryException("Missing function binding for external '" + name + "'");
            var parameters = function.Method.GetParameters();
            var args = item.GetProperty("args").EnumerateArray()
                .Select((a, i) => Convert.ChangeType(Value(a), parameters[i].ParameterType)).ToArray();
            var result = function.DynamicInvoke(args);
            if (item.TryGetProperty("result", out var target)) Assign(target.GetString(), result);
        }

        // Looks ahead through labels and diverts: at choices they wait, at the end nothing does.
        void LookAhead()
        {
            currentChoices = new List<Choice>();
            canContinue = false;
            for (int guard = 0; place < content.Length && guard <= content.Length; guard++)
            {
                var item = content[place];
                switch (Kind(item))
                {
                    case "label": place++; continue;
                    case "divert": place = Label(item.GetProperty("divert").GetString()); continue;
                    case "end": return;
                    case "choices":
                        currentChoices = item.GetProperty("choices").EnumerateArray().Select((c, i) => new Choice
                        {
                            text = c.GetProperty("text").GetString(),
                            index = i,
                            divert = c.TryGetProperty("divert", out var d) ? d.GetString() : null,
                        }).ToList();
                        return;
                    default: canContinue = true; return;
                }
            }
        }

        void Fail(string message)
        {
            currentErrors.Add(message);
            place = content.Length;
            currentChoices = new List<Choice>();
            canContinue = false;
        }

        public void ChooseChoiceIndex(int choiceIdx)
        {
            if (choiceIdx < 0 || choiceIdx >= currentChoices.Count) throw new ArgumentOutOfRangeException(nameof(choiceIdx), "choice out of range");
            var choice = currentChoices[choiceIdx];
            try
            {
                place = choice.divert != null ? Label(choice.divert) : place + 1;
                LookAhead();
            }
            catch (StoryException e)
            {
                Fail(e.Message);
            }
        }

        internal void Assign(string name, object value, bool notify = true)
        {
            variables.TryGetValue(name, out var old);
            variables[name] = value;
            if (notify && !Equals(old, value) && observers.TryGetValue(name, out var list))
                foreach (var observer in list.ToList()) observer(name, value);
        }

        public void BindExternalFunction<T1, T2>(string funcName, Func<T1, T2, object> func)
        {
            functions[funcName] = func;
        }

        public void ObserveVariable(string variableName, VariableObserver observer)
        {
            if (!observers.ContainsKey(variableName)) observers[variableName] = new List<VariableObserver>();
            observers[variableName].Add(observer);
        }

        // Restores the place after LoadJson.
        internal void Restore(int newPlace)
        {
            place = newPlace;
            LookAhead();
        }
    }

    public class StoryException : Exception
    {
        public StoryException(string message) : base(message) { }
    }

    /// <summary>Saves and restores the place and the variables, without calling observers.</summary>
    public class StoryState
    {
        readonly Story story;
        public List<string> outputStream { get; internal set; }

        internal StoryState(Story story)
        {
            this.story = story;
            outputStream = new List<string>();
        }

        public string ToJson()
        {
            return JsonSerializer.Serialize(new Dictionary<string, object>
            {
                { "place", story.place },
                { "variables", story.variables },
                { "output", outputStream },
                { "tags", story.currentTags },
            });
        }

        public void LoadJson(string json)
        {
            var root = JsonDocument.Parse(json.Trim()).RootElement;
            foreach (var v in root.GetProperty("variables").EnumerateObject()) story.Assign(v.Name, Story.Value(v.Value), false);
            outputStream = root.GetProperty("output").EnumerateArray().Select(e => e.GetString()).ToList();
            story.currentTags = root.GetProperty("tags").EnumerateArray().Select(e => e.GetString()).ToList();
            story.Restore(root.GetProperty("place").GetInt32());
        }
    }

    public class VariablesState : IEnumerable<string>
    {
        readonly Story story;
        internal VariablesState(Story story) { this.story = story; }

        public object this[string variableName]
        {
            get { return story.variables.TryGetValue(variableName, out var value) ? value : null; }
            set { story.Assign(variableName, value); }
        }

        public IEnumerator<string> GetEnumerator() { return story.variables.Keys.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
