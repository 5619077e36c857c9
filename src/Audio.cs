/*
 * Keeps one persistent audio player with ambience, three music tracks, one AudioSource per sound
 * effect, and mixer snapshots for muting. Awake builds the sound-effect names from SFXType,
 * creates a source for each, and turns the names into paths under streaming assets. It then starts
 * LoadClips, which fetches every clip in turn and finally starts the ambience. PlaySFX finds a
 * source by its SFXType value, so sources, names and enum values share one order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class Audio : MonoBehaviour
{
    private static Audio instance;
    [SerializeField]
    private AudioSource asPrefab;
    [SerializeField]
    private AudioSource mainMusic;
    [SerializeField]
    private AudioSource startMusic;
    [SerializeField]
    private AudioSource victoryMusic;
    [SerializeField]
    private AudioSource amb;
    [SerializeField]
    private AudioMixerSnapshot defaultSnap;
    [SerializeField]
    private AudioMixerSnapshot muteSnap;
    private bool isMuted;
    /// <summary>
    /// Filled in Awake in the order of audiosSFXPathNames. PlaySFX indexes it by SFXType value.
    /// </summary>
    public List<AudioSource> audiosSFX;
    /// <summary>
    /// Holds effect names at first, which are then replaced in place by their paths relative to
    /// streaming assets.
    /// </summary>
    private string[] audiosSFXPathNames;

    /// <summary>
    /// Lazily finds the scene's Audio and runs its Awake. Returns null after logging an error when
    /// none exists.
    /// </summary>
    public static Audio Instance
    {
        get
        {
            if (instance == null)
            {
                var nullOrAudio = FindObjectOfType<Audio>();
                if (nullOrAudio == null)
                {
                    Debug.LogError("Couldn't find any Audio instances in the scene");
                }
                else
                {
                    nullOrAudio.Awake();
                }
            }
            return instance;
        }
    }

    void Awake()
    {
        // Instance may already have run it before Unity's own call.
        if (instance == this) return;
        if (instance != null && instance != this)
        {
            // A second Audio destroys itself, leaving the first one, which survives scene loads.
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            // The array follows the SFXType order, so that (int)sfxType picks the matching source.
            audiosSFXPathNames = new string[] { 
                 SFXType.animalAttack.ToString(),
                 SFXType.animalJump.ToString(),
                 SFXType.animalLand.ToString(),
                 SFXType.animalSwitchCougar.ToString(),
                 SFXType.animalSwitchFly.ToString(),
                 SFXType.animalSwitchFox.ToString(),
                 SFXType.animalSwitchRat.ToString(),
                 SFXType.animalSwitchSeed.ToString(),
                 SFXType.burrowFly.ToString(),
                 SFXType.buttonWood.ToString(),
                 SFXType.death.ToString(),
                 SFXType.foodWebArrow.ToString(),
                 SFXType.foodWebGlow.ToString(),
                 SFXType.hitSpikes.ToString(),
                 SFXType.hitWall.ToString(),
                 SFXType.panelOpen.ToString(),
                 SFXType.playerAttack.ToString(),
                 SFXType.playerJump.ToString(),
                 SFXType.playerLand.ToString(),
                 SFXType.seedPlantAndTreeGrow.ToString()
            };
            for (int i = 0;  i < audiosSFXPathNames.Length; i++) {
                var newAS = Instantiate(asPrefab, Vector3.zero, Quaternion.identity, transform);
                newAS.name = "as " + audiosSFXPathNames[i];
                audiosSFX.Add(newAS);
            }

            var sfxFolderPath = "/Audio/sfx - ";
            var wavExtension = ".wav";
            for (int i = 0; i < audiosSFXPathNames.Length; i++)
            {
                // For example, animalJump becomes /Audio/sfx - animalJump.wav.
                audiosSFXPathNames[i] = sfxFolderPath + audiosSFXPathNames[i] + wavExtension;
            }
                     
            StartCoroutine(LoadClips());
            DontDestroyOnLoad(this);
        }
    }

    string GetPlatformsStreamAssetsPath(string relativePath)
    {
        return Application.streamingAssetsPath + relativePath;

    }

    /// <summary>
    /// Each request is awaited before the next starts. Clips therefore arrive one by one, and the
    /// ambience plays only after all of them have loaded.
    /// </summary>
    IEnumerator LoadClips()
    {
        string path;
        WWW request;

        path = GetPlatformsStreamAssetsPath("/Audio/amb - main.ogg");
        request = new WWW(path);
        yield return request;
        amb.clip = request.GetAudioClip();
        amb.clip.name = "amb - main";
      
        path = GetPlatformsStreamAssetsPath("/Audio/mus - main.ogg");
        request = new WWW(path);
        yield return request;
        mainMusic.clip = request.GetAudioClip();
        mainMusic.clip.name = "mus - main";

        path = GetPlatformsStreamAssetsPath("/Audio/mus - start.wav");
        request = new WWW(path);
        yield return request;
        startMusic.clip = request.GetAudioClip();
        startMusic.clip.name = "mus - start";

        path = GetPlatformsStreamAssetsPath("/Audio/mus - victory.wav");
        request = new WWW(path);
        yield return request;
        victoryMusic.clip = request.GetAudioClip();
        victoryMusic.clip.name = "mus - victory";

        for (int i = 0; i < audiosSFX.Count; ++i)
        {
            path = GetPlatformsStreamAssetsPath(audiosSFXPathNames[i]);
            request = new WWW(path);
            yield return request;
            audiosSFX[i].clip = request.GetAudioClip();
            // Clip names drop the folder, so the example above becomes sfx - animalJump.wav.
            audiosSFX[i].clip.name = audiosSFXPathNames[i].Replace("/Audio/", string.Empty);
        }

        PlayAmb(true);
    }

    public void PlaySFX(SFXType sfxType)
    {
        if (sfxType == SFXType.NONE) return;
        // NONE plays nothing. Any other value is used directly as a list index.
        audiosSFX[(int)sfxType].Play();
    }

    public void PlayAmb(bool value)
    {
        if (value)
        {
            amb.Play();
        }
        else
        {
            amb.Stop();
        }
    }

    public void PlayMainMusic(bool value)
    {
        if (value)
        {
            mainMusic.Play();
        }
        else
        {
            mainMusic.Stop();
        }
    }

    public void PlayStartMusic(bool value)
    {
        if (value)
        {
            startMusic.Play();
        }
        else
        {
            startMusic.Stop();
        }
    }

    public void PlayVictoryMusic(bool value)
    {
        if (value)
        {
            victoryMusic.Play();
        }
        else
        {
            victoryMusic.Stop();
        }
    }

    public void Mute(bool value)
    {
        // Snapshots switch instantly, and setting the current state again does nothing.
        if (isMuted == value) return;

        if (value)
        {
            muteSnap.TransitionTo(0);
        }
        else
        {
            defaultSnap.TransitionTo(0);
        }
        isMuted = value;
    }

    /// <summary>
    /// UnMute(true) is the same as Mute(false).
    /// </summary>
    public void UnMute(bool value)
    {
        Mute(!value);
    }

    public bool IsMuted()
    {
        return isMuted;
    }
}
