// The player (does Unity's part): the user's text commands, shared by the player and the tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    /// <summary>A command that has begun: the game time it still needs, and what ends it.</summary>
    public sealed class Pending
    {
        public float Seconds;
        public Action End;
    }

    public sealed class Commands
    {
        private readonly HashSet<GameObject> pointersDown = new HashSet<GameObject>();
        public TextWriter Out = Console.Out;

        /// <summary>Finds an object by its path from a scene root, inactive ones included; a step NAME[N] is the N-th of that name.</summary>
        public static GameObject Find(string path)
        {
            return Walk(Engine.Roots().Select(r => r.transform), path.Trim('/').Split('/'), 0)?.gameObject;
        }

        private static Transform Walk(IEnumerable<Transform> level, string[] steps, int i)
        {
            Match m = Regex.Match(steps[i], @"^(.*)\[(\d{1,9})\]$");
            List<Transform> named = level.Where(t => t.name == (m.Success ? m.Groups[1].Value : steps[i])).ToList();
            if (m.Success) named = named.Skip(int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture)).Take(1).ToList();
            foreach (Transform t in named)
            {
                Transform found = i == steps.Length - 1 ? t : Walk(t.Cast<Transform>(), steps, i + 1);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>An object that the user can reach: it is there and shown.</summary>
        private GameObject Need(string path)
        {
            GameObject go = Find(path);
            if (go == null) throw new ArgumentException("no object at " + path);
            if (!go.activeInHierarchy) throw new ArgumentException(path + " is not shown");
            return go;
        }

        private static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        /// <summary>Starts a command line; the caller runs the loop for the time it returns.</summary>
        public Pending Begin(string line)
        {
            string[] w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            Pending done = new Pending();
            if (w.Length == 0 || w[0].StartsWith("#")) return done;
            try
            {
                switch (w[0])
                {
                    case "scene": Engine.LoadScene(w[1]); return new Pending { Seconds = 1f / 60f };
                    case "wait": return new Pending { Seconds = Number(w[1]) };
                    case "click": Click(Need(Rest(line, 1))); return done;
                    case "type": Need(w[1]).GetComponent<TMP_InputField>().Type(Rest(line, 2)); return done;
                    case "choose": Need(w[1]).GetComponent<TMP_Dropdown>().value = int.Parse(w[2], CultureInfo.InvariantCulture); return done;
                    case "slide": Need(w[1]).GetComponent<Slider>().value = Number(w[2]); return done;
                    case "press": return Press(w);
                    case "axis": return Axis(w);
                    case "touch": UnityEngine.Input.Touch(); return done;
                    case "drag": Drag(Need(w[1]), Number(w[2]), Number(w[3])); return done;
                    case "release": Release(Need(w[1])); return done;
                    case "send": Send(w[1], w[2], Rest(line, 3)); return done;
                    case "show": Out.Write(Show(w.Length > 1 ? Rest(line, 1) : null)); return done;
                    case "quit": Application.Quit(); return done;
                    default: Out.WriteLine("unknown command: " + w[0]); return done;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException || e is NullReferenceException)
            {
                Out.WriteLine("cannot " + line.Trim() + ": " + e.Message);
                return done;
            }
        }

        private static string Rest(string line, int words)
        {
            string s = line.TrimStart();
            for (int i = 0; i < words; i++)
            {
                int space = s.IndexOfAny(new[] { ' ', '\t' });
                s = space < 0 ? "" : s.Substring(space + 1).TrimStart();
            }
            return s;
        }

        private static void Click(GameObject go)
        {
            Button b = go.GetComponent<Button>();
            Toggle t = go.GetComponent<Toggle>();
            if (b != null) b.Press();
            else if (t != null) t.Press();
            else if (go.GetComponents<Collider>().Any(c => c.enabled)) Engine.SendToObject(go, "OnMouseDown", null);
            else throw new ArgumentException("the mouse reaches no collider on " + go.name);
        }

        private static Pending Press(string[] w)
        {
            KeyCode[] keys = w[1].Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k, true)).ToArray();
            foreach (KeyCode k in keys) UnityEngine.Input.Press(k);
            return new Pending
            {
                Seconds = w.Length > 2 ? Number(w[2]) : 1f / 60f,
                End = () => { foreach (KeyCode k in keys) UnityEngine.Input.Release(k); }
            };
        }

        private static Pending Axis(string[] w)
        {
            if (w[1] == "Mouse") w = new[] { w[0], "Mouse " + w[2] }.Concat(w.Skip(3)).ToArray();
            string name = w[1];
            UnityEngine.Input.SetAxis(name, Number(w[2]));
            if (w.Length < 4) return new Pending();
            return new Pending { Seconds = Number(w[3]), End = () => UnityEngine.Input.SetAxis(name, 0f) };
        }

        private void Drag(GameObject go, float x, float y)
        {
            PointerEventData data = new PointerEventData(null) { position = new Vector2(x, y) };
            if (pointersDown.Add(go))
            {
                data.pressPosition = data.position;
                foreach (IPointerDownHandler h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
            }
            foreach (IDragHandler h in go.GetComponents<IDragHandler>()) h.OnDrag(data);
        }

        private void Release(GameObject go)
        {
            pointersDown.Remove(go);
            PointerEventData data = new PointerEventData(null);
            foreach (IPointerUpHandler h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
        }

        private void Send(string objectName, string method, string arg)
        {
            GameObject go = GameObject.Find(objectName);
            if (go == null) throw new ArgumentException("no active object named " + objectName);
            go.SendMessage(method, arg);
        }

        /// <summary>What the screen shows under a path, or the roots and the GUI labels.</summary>
        public static string Show(string path)
        {
            StringBuilder sb = new StringBuilder();
            if (path == null)
            {
                sb.AppendLine("scene " + Engine.CurrentScene);
                foreach (GameObject root in Engine.Roots()) sb.AppendLine(root.name + (root.activeSelf ? "" : " (inactive)"));
                foreach (string label in GUI.Labels) sb.AppendLine("GUI: " + label);
                return sb.ToString();
            }
            GameObject go = Find(path);
            if (go == null) return "nothing at " + path + Environment.NewLine;
            Describe(sb, go, 0);
            return sb.ToString();
        }

        private static void Describe(StringBuilder sb, GameObject go, int depth)
        {
            sb.Append(new string(' ', depth * 2)).Append(go.name);
            if (!go.activeSelf) sb.Append(" (inactive)");
            sb.Append(" pos=").Append(go.transform.position);
            if (go.transform.eulerAngles != Vector3.zero) sb.Append(" rot=").Append(go.transform.eulerAngles);
            foreach (Component c in go.GetComponents<Component>())
            {
                switch (c)
                {
                    case TMP_InputField i: sb.Append(" input=\"").Append(i.text).Append('"'); break;
                    case TMP_Dropdown d: sb.Append(" dropdown=").Append(d.value).Append(d.value >= 0 && d.value < d.options.Count ? " \"" + d.options[d.value].text + "\"" : ""); break;
                    case TMP_Text t: sb.Append(" text=\"").Append(t.text).Append("\" color=").Append(t.color); break;
                    case Text t: sb.Append(" text=\"").Append(t.text).Append("\" color=").Append(t.color); break;
                    case Image i: sb.Append(" color=").Append(i.color); break;
                    case Camera cam: sb.Append(" background=").Append(cam.backgroundColor); break;
                    case Light l: sb.Append(" intensity=").Append(l.intensity.ToString("0.##", CultureInfo.InvariantCulture)); break;
                    case AudioSource a: sb.Append(" volume=").Append(a.volume.ToString("0.##", CultureInfo.InvariantCulture)).Append(a.isPlaying ? " playing" : " stopped"); break;
                    case Animation a: foreach (AnimationState st in a) if (st.enabled) sb.Append(" clip=\"").Append(st.name).Append('"'); break;
                    case MeshFilter f when f.sharedMesh != null: sb.Append(" vertices=").Append(f.sharedMesh.vertices.Length).Append(" triangles=").Append(f.sharedMesh.triangles.Length / 3); break;
                    case Slider s: sb.Append(" slider=").Append(s.value.ToString("0.###", CultureInfo.InvariantCulture)); break;
                    case Toggle t: sb.Append(" toggle=").Append(t.isOn ? "on" : "off"); break;
                    case RawImage r when r.texture != null: sb.Append(" texture=").Append(r.texture.width).Append('x').Append(r.texture.height); break;
                    case CanvasGroup g: sb.Append(" alpha=").Append(g.alpha.ToString("0.##", CultureInfo.InvariantCulture)); break;
                    case Button b: sb.Append(" [button").Append(b.interactable ? "" : ", disabled").Append(']'); break;
                }
            }
            sb.AppendLine();
            foreach (Transform child in go.transform) Describe(sb, child.gameObject, depth + 1);
        }
    }
}
