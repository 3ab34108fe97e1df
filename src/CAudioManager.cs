/*
 * Loads audio clips from Resources and plays each one on its own AudioSource component added to
 * the manager's GameObject, tracking them as CSound entries. Effective volume is the sound's own
 * volume times a global volume times either the music or the SFX volume. Update prunes entries
 * each frame: non-looping sources that have stopped, and sounds whose TimeOutAndDelete countdown
 * runs out. The static Instance is set in Start, so CSound.Play and other callers need the
 * component to have started first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CAudioManager : MonoBehaviour
{
    /// <summary>
    /// Per-sound record. Volume is the base level before the manager's multipliers are applied.
    /// </summary>
    public class CSound
    {
        private AudioSource m_Source;

        public AudioSource Source
        {
            get { return m_Source; }
            set { m_Source = value; }
        }

        private AudioClip m_Clip;

        public AudioClip Clip
        {
            get { return m_Clip; }
            set { m_Clip = value; }
        }

        private bool m_Playing = false;

        public bool Playing
        {
            get { return m_Playing; }
            set { m_Playing = value; }
        }

        private bool m_Loop = false;

        public bool Loop
        {
            get { return m_Loop; }
            set { m_Loop = value; }
        }

        private float m_TimeOutAndDelete = 0.0f;

        public float TimeOutAndDelete
        {
            get { return m_TimeOutAndDelete; }
            set { m_TimeOutAndDelete = value; }
        }

        private float m_Volume = 1.0f;

        public float Volume
        {
            get { return m_Volume; }
            set { m_Volume = value; }
        }

        /// <summary>
        /// Recomputes the volume from the current manager settings on each play. For example,
        /// Volume 0.5, global 0.8 and SFX 1.0 give 0.4.
        /// </summary>
        public void Play()
        {
            m_Playing = true;

            if (m_Type == _AudioType.Music)
                m_Source.volume = m_Volume * CAudioManager.Instance.GlobalVolume * CAudioManager.Instance.MusicVolume;
            else
                m_Source.volume = m_Volume * CAudioManager.Instance.GlobalVolume * CAudioManager.Instance.SFXVolume;

            m_Source.Play();
        }

        public void Stop()
        {
            if (m_Source != null)
            {
                m_Playing = false;
                m_Source.Stop();
            }
        }

        private _AudioType m_Type = _AudioType.SFX;

        public _AudioType Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        private string m_Resource = string.Empty;

        public string Resource
        {
            get { return m_Resource; }
            set { m_Resource = value; }
        }
    }

    public enum _AudioType
    {
        Music,
        SFX
    }

    public enum _TimesLoaded
    {
        Multiple,
        OnlyOnce
    }

    private static CAudioManager m_Instance = null;

    public static CAudioManager Instance
    {
        get { return CAudioManager.m_Instance; }
        set { m_Instance = value; }
    }

    private List<CSound> m_Sounds = new List<CSound>();

    private float m_GlobalVolume = 1.0f;

    public float GlobalVolume
    {
        get { return m_GlobalVolume; }
        set { m_GlobalVolume = value; }
    }

    private float m_SFXVolume = 1.0f;

    public float SFXVolume
    {
        get { return m_SFXVolume; }
        set { m_SFXVolume = value; }
    }

    private float m_MusicVolume = 1.0f;

    public float MusicVolume
    {
        get { return m_MusicVolume; }
        set { m_MusicVolume = value; }
    }

    void Start()
    {
        CAudioManager.m_Instance = this;
    }

    void Update()
    {
        // Counting down lets Remove delete entries without skipping the next one.
        for (int i = m_Sounds.Count - 1; i >= 0; i--)
        {
            if (m_Sounds[i].Source == null) continue;

            // A non-looping sound added with _autoplay false is not playing, so it is destroyed
            // and removed here on the next Update unless it is started first.
            if (m_Sounds[i].Source.isPlaying == false && m_Sounds[i].Loop == false)
            {
                UnityEngine.Object.DestroyImmediate(m_Sounds[i].Source);
                m_Sounds.Remove(m_Sounds[i]);
            }
            else if (m_Sounds[i].TimeOutAndDelete > 0.0f)
            {
                // The countdown runs only when the value is positive, so zero means no timeout. It
                // is reached only for sounds that are still playing or are looping.
                m_Sounds[i].TimeOutAndDelete -= Game.Instance.FrameTick;

                if (m_Sounds[i].TimeOutAndDelete <= 0.0f)
                {
                    UnityEngine.Object.DestroyImmediate(m_Sounds[i].Source);
                    m_Sounds.Remove(m_Sounds[i]);
                }
            }
        }
    }

    public CSound Add(string _resource, bool _loop, bool _autoplay, float _volume = 1.0f, _AudioType _type = _AudioType.SFX, _TimesLoaded _loaded = _TimesLoaded.Multiple)
    {
        // OnlyOnce matches by case-insensitive substring. Asking for a path contained in an
        // already loaded resource name returns that existing sound without reloading or replaying
        // it.
        if (_loaded == _TimesLoaded.OnlyOnce)
        {
            foreach (CSound item in m_Sounds)
            {
                if (item.Resource.IndexOf(_resource, StringComparison.OrdinalIgnoreCase) != -1)
                    return item;
            }
        }

        CSound take = new CSound();

        // Load returns null for a missing path or a non-AudioClip asset, which takes the logging
        // branch and returns null.
        take.Clip = Resources.Load(_resource, typeof(AudioClip)) as AudioClip;

        if (take.Clip != null)
        {
            take.Resource = _resource;
            take.Loop = _loop;
            take.Playing = _autoplay;
            take.Type = _type;
            take.Volume = _volume;
            // Each sound gets a new AudioSource on this GameObject, and Update or Destroy removes
            // it again.
            take.Source = gameObject.AddComponent(typeof(AudioSource)) as AudioSource;

            if (_type == _AudioType.Music)
                take.Source.volume = _volume * m_GlobalVolume * m_MusicVolume;
            else
                take.Source.volume = _volume * m_GlobalVolume * m_SFXVolume;

            take.Source.loop = _loop;
            take.Source.clip = take.Clip;

            // Playing was set from _autoplay above, and Update never clears it when a clip ends;
            // only Stop does.
            if (_autoplay && take.Clip != null)
                take.Source.Play();

            m_Sounds.Add(take);

            return take;
        }
        else
        {
            Util.Log(this, "CAudio: Add: Clip is Null");
        }

        return null;
    }

    /// <summary>
    /// With false, every source is set to the global volume alone. With true, each sound goes back
    /// to its own Volume without the global or type multipliers.
    /// </summary>
    public void ResetVolumes(bool _resetToOriginal)
    {
        for (int i = m_Sounds.Count - 1; i >= 0; i--)
        {
            if (!_resetToOriginal)
                m_Sounds[i].Source.volume = m_GlobalVolume;
            else
                m_Sounds[i].Source.volume = m_Sounds[i].Volume;
        }
    }

    /// <summary>
    /// Sets the raw source volume for one type and leaves each CSound's Volume as it was. The next
    /// Play recomputes the volume from the multipliers and overrides this value.
    /// </summary>
    public void ModifyVolumes(_AudioType _type, float _volume)
    {
        foreach (CSound item in m_Sounds)
        {
            if (item.Type == _type)
                item.Source.volume = _volume;
        }
    }

    /// <summary>
    /// Object.Destroy removes the component at the end of the frame, unlike the immediate removal
    /// in Update. The loop stops at the first match, and a sound not in the list is ignored.
    /// </summary>
    public void Destroy(CSound _sound)
    {
        if (_sound == null)
            return;

        for (int i = m_Sounds.Count - 1; i >= 0; i--)
        {
            if (m_Sounds[i] == _sound)
            {
                m_Sounds[i].Stop();
                UnityEngine.Object.Destroy(m_Sounds[i].Source);
                m_Sounds.RemoveAt(i);
                break;
            }
        }
    }
}
