// Stand-in for the Unity engine, not Unity's code: physics, the grid, drawing, scenes, UI, events, input and text.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);
        public bool isTrigger;
        public bool enabled = true;

        internal (Vector3 min, Vector3 max) Bounds()
        {
            var corners = Enumerable.Range(0, 8).Select(i => transform.TransformPoint(center + Vector3.Scale(size / 2, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1)))).ToList();
            return (new Vector3(corners.Min(c => c.x), corners.Min(c => c.y), corners.Min(c => c.z)), new Vector3(corners.Max(c => c.x), corners.Max(c => c.y), corners.Max(c => c.z)));
        }
    }

    public class CharacterController : Collider
    {
        /// <summary>
        /// Moves straight through everything, whereas Unity's CharacterController stops or slides
        /// at colliders.
        /// </summary>
        public void Move(Vector3 motion)
        {
            transform.position += motion;
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
    }

    public static class Physics
    {
        /// <summary>
        /// An origin inside a collider hits it at distance zero here, whereas Unity does not report
        /// that collider.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float nearest = maxDistance;
            foreach (Collider collider in Colliders().Where(c => (layerMask & 1 << c.gameObject.layer) != 0))
            {
                var (min, max) = collider.Bounds();
                float near = 0;
                float far = nearest;
                for (int i = 0; i < 3; i++)
                {
                    float t1 = (min[i] - origin[i]) / direction[i];
                    float t2 = (max[i] - origin[i]) / direction[i];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near <= far)
                {
                    nearest = near;
                    hitInfo.collider = collider;
                }
            }
            return hitInfo.collider;
        }

        internal static void Step()
        {
            List<Collider> colliders = Colliders();
            foreach (Collider trigger in colliders.Where(c => c.isTrigger))
            {
                foreach (CharacterController other in colliders.OfType<CharacterController>())
                {
                    var (a, b) = (trigger.Bounds(), other.Bounds());
                    if (other.transform.root != trigger.transform.root && Enumerable.Range(0, 3).All(i => a.min[i] < b.max[i] && b.min[i] < a.max[i]))
                    {
                        trigger.gameObject.SendMessage("OnTriggerStay", other);
                    }
                }
            }
        }

        static List<Collider> Colliders()
        {
            return Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<Collider>().Where(c => c.enabled).ToList();
        }
    }

    public class Grid : Component
    {
        /// <summary>
        /// Uses unit cells with y and z swapped, whereas Unity's Grid follows its cellSize and
        /// cellSwizzle.
        /// </summary>
        public Vector3 CellToLocal(Vector3Int cell) => new Vector3(cell.x, cell.z, cell.y);

        public Vector3Int WorldToCell(Vector3 world)
        {
            Vector3 local = transform.InverseTransformPoint(world);
            return new Vector3Int((int)MathF.Floor(local.x), (int)MathF.Floor(local.z), (int)MathF.Floor(local.y));
        }
    }

    [Serializable]
    public class Material
    {
        public Color color;
    }

    public class MeshRenderer : Component
    {
        public Material material = new Material();
    }

    public class Animator : Component
    {
        List<string> flags = new List<string>();

        public void SetBool(string name, bool value)
        {
            flags.Remove(name);
            if (value)
            {
                flags.Add(name);
            }
        }

        public bool GetBool(string name) => flags.Contains(name);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    public static class SceneManager
    {
        public static List<Action> scenes = new List<Action>();
        static Scene active;

        public static Scene GetActiveScene() => active;

        /// <summary>
        /// Clears and rebuilds the scene at once, whereas Unity finishes the load in the next
        /// frame.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            Engine.objects.Clear();
            active.buildIndex = sceneBuildIndex;
            scenes[sceneBuildIndex]();
        }
    }
}

namespace UnityEngine.UI
{
    public class Slider : Component
    {
        public float value;

        /// <summary>
        /// Stores the input unclamped, whereas Unity clamps it to the slider's range.
        /// </summary>
        public void SetValueWithoutNotify(float input)
        {
            value = input;
        }
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        List<Action> calls = new List<Action>();

        public void AddListener(Action call) => calls.Add(call);

        public void Invoke() => calls.ForEach(call => call());
    }
}

namespace UnityEngine.InputSystem
{
    public class InputValue
    {
        object value;

        public InputValue(object value)
        {
            this.value = value;
        }

        public T Get<T>() => (T)value;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text;
    }
}
