// Stand-in for UnityEngine.GameObject: a named node in a scene with components, activation and Find.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool m_Active = true;
        internal SceneData sceneData;   // null for a template (Resources) object outside every scene
        internal bool awakePending;    // built, not yet through its first activation pass

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Engine.ActiveOrDefaultScene()) { }

        internal GameObject(string name, SceneData scene)
        {
            this.name = name;
            var t = new RectTransform();
            t.m_GameObject = this;
            components.Add(t);
            if (scene != null) { sceneData = scene; scene.roots.Add(this); }
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public Scene scene => new Scene(sceneData);
        public bool activeSelf => m_Active;
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || sceneData == null || !sceneData.loaded) return false;
                for (var t = transform; t != null; t = t.parent) if (!t.gameObject.m_Active) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Active == value || destroyed) return;
            bool was = activeInHierarchy;
            m_Active = value;
            bool now = activeInHierarchy;
            if (!was && now) Engine.Activate(this);
            else if (was && !now) Engine.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = Engine.Create(type, this);
            if (activeInHierarchy) Engine.Activate(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components) if (!c.destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();

        public static GameObject Find(string name) => Engine.FindActive(name);
    }
}
