using System;
using UnityEngine;

namespace CyviRa.Settings
{
    /// <summary>
    /// Settings asset reached through a static Instance: the asset named by EasySettingsAttribute is
    /// loaded from Resources, or a new one with its defaults is made.
    /// </summary>
    public abstract class EasySettingsProvider<T> : ScriptableObject where T : EasySettingsProvider<T>
    {
        protected static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    var attribute = (EasySettingsAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(EasySettingsAttribute));
                    T settings = attribute != null ? Resources.Load<T>(attribute.FileName) : null;
                    _instance = settings != null ? settings : CreateInstance<T>();
                    _instance.RuntimeInit();
                }

                return _instance;
            }
        }

        public abstract void RuntimeInit();
    }
}
