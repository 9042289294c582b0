/*
 * Keeps one highest-unlocked building index for each of six building sets and shows that progress
 * by whitening entries of a shared image array. Awake dims every image and then calls Load, which
 * fills the six slots from the saved array or with -1 and lights each set's range. Unlocked raises
 * a slot and lights the matching image during play. Save writes the array and then calls gc.Save,
 * and it runs on quit and whenever the app is paused.
 */
using UnityEngine;
using UnityEngine.UI;

public class SaveController : MonoBehaviour
{
    /// <summary>
    /// The same key string is passed to Exists, LoadArray and Save, so the saved array is written
    /// and read back from one place.
    /// </summary>
    const string saveUnlockPath = "save.es?encrypt=true&password=PASSWORD_PLACEHOLDER&tag=unlocks";
    GameController gc;
    [SerializeField]
    Image[] images;
    /// <summary>
    /// One entry per set (index 0 to 5), holding the highest building index unlocked so far, with
    /// -1 meaning none.
    /// </summary>
    int[] buildings;
    void Awake()
    {
        // The array is created before Load runs, and Load sizes its loops from it, so the count of
        // sets is fixed here at six.
        buildings = new int[6];
        gc = GetComponent<GameController>();
        // Black at 20 percent alpha marks locked entries, and Load then turns unlocked ones white.
        var col = new Color(0,0,0,.2f);
        for(int i = 0; i < images.Length; i++)
        {
            images[i].color = col;
        }
        Load();
    }
    void Load()
    {
        if (ES2.Exists(saveUnlockPath))
        {
            int[] saved = ES2.LoadArray<int>(saveUnlockPath);
            // A saved array shorter than six is padded with -1, so sets missing from an older save
            // start fully locked; extra saved entries are ignored.
            for (int i = 0; i < buildings.Length; i++)
            {
                if (i >= saved.Length)
                {
                    buildings[i] = -1;
                }
                else
                {
                    buildings[i] = saved[i];
                }
            }
        }
        else
        {
            for (int i = 0; i < buildings.Length; i++)
            {
                buildings[i] = -1;
            }
        }
        int startIndex = 0;
        for(int i = 0; i < buildings.Length; i++)
        {
            startIndex = GetStartIndex(i);
            // A stored value of n whitens images start+0 to start+n, as Unlocked lit them, e.g. 3
            // for set 1 lights 29 to 32. A stored -1 lights none, and levels past the last image
            // light nothing.
            for(int j = 0; j <= buildings[i] && startIndex + j < images.Length; j++)
            {
                images[startIndex + j].color = Color.white;
            }
        }
    }
    /// <summary>
    /// Maps a set slot to the first image of its block; the blocks in images run set 2 from 0, set
    /// 0 from 18, set 1 from 29, set 3 from 40, set 4 from 51 and set 5 from 65. Any other value
    /// returns 0.
    /// </summary>
    int GetStartIndex(int set)
    {
        if (set == 0) return 18;
        else if (set == 1) return 29;
        else if (set == 2) return 0;
        else if (set == 3) return 40;
        else if (set == 4) return 51;
        else if (set == 5) return 65;

        return 0;
    }
    public void Save()
    {
        // The buildings array is written before gc.Save is called.
        ES2.Save(buildings, saveUnlockPath);
        gc.Save();
    }
    /// <summary>
    /// Set codes are hundreds (0, 100, up to 500) and map to slots 0 to 5, and any other code is
    /// ignored. A slot only ever grows, so a repeated or lower building does nothing. Example: code
    /// 100 with building 2 while slot 1 holds 1 whitens images[29 + 2] = images[31] and stores 2.
    /// </summary>
    public void Unlocked(int set, int building)
    {
        switch (set)
        {
            case 0:
                if (building > buildings[0])
                {
                    images[GetStartIndex(0) + building].color = Color.white;
                    buildings[0] = building;
                }
                break;
            case 100:
                if (building > buildings[1])
                {
                    images[GetStartIndex(1) + building].color = Color.white;
                    buildings[1] = building;
                }
                break;
            case 200:
                if (building > buildings[2])
                {
                    images[GetStartIndex(2) + building].color = Color.white;
                    buildings[2] = building;
                }
                break;
            case 300:
                if(building > buildings[3])
                {
                    // For sets 3 to 5 the stored level still rises when the image index falls past
                    // the array, so progress is kept even with no image to light.
                    if(GetStartIndex(3) + building < images.Length)
                    {
                        images[GetStartIndex(3) + building].color = Color.white;
                    }
                    buildings[3] = building;
                }
                break;
            case 400:
                if (building > buildings[4])
                {
                    if (GetStartIndex(4) + building < images.Length)
                    {
                        images[GetStartIndex(4) + building].color = Color.white;
                    }
                    buildings[4] = building;
                }
                break;
            case 500:
                if (building > buildings[5])
                {
                    if (GetStartIndex(5) + building < images.Length)
                    {
                        images[GetStartIndex(5) + building].color = Color.white;
                    }
                    buildings[5] = building;
                }
                break;
        }
    }
    void OnApplicationQuit()
    {
        Save();
    }
    void OnApplicationPause(bool pauseStatus)
    {
        // Saves only when the app goes into the background; resuming does nothing.
        if (pauseStatus)
        {
            Save();
        }
        else
        {
            
        }
    }
}
