/*
 * Cycles through the image files listed by a cloud content object, returning one sprite per call
 * and skipping files that miss a filename filter or fail to load. A cache parallel to the file
 * list is filled lazily in file order, with null marking a skipped file so it is never retried.
 * The cache and the cycle index reset when the filter changes or a different list instance
 * appears.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.GveInterface;
using Mk.Common.Server;
using UnityEngine;
using UnityEngine.UI;

public class GveUI_CloudSync {

    private readonly List<Sprite> Sprites = new List<Sprite>();

    private const bool Verbose = false;
    private const bool DestroyOldSprites = false;

    public readonly MkCloudContent Content;
    private ReadOnlyCollection <string> ImageFilePaths;
    private List<string> Filter;
    private int iSprite;

    private static readonly MkLog log = new MkLog(typeof(GveUI_CloudSync));

    public GveUI_CloudSync(MkCloudContent Content) {
        if (Content == null) {
            throw new ArgumentException("GveUI_CloudSync null Content");
        }
        this.Content = Content;
    }

    public Sprite CurrentSprite { get; private set; }
    public string CurrentFilePath { get; private set; }

    /// <summary>
    /// The sequence is copied, and null turns filtering off. The cache is cleared because its null
    /// entries were decided by the previous filter.
    /// </summary>
    public void SetFilter(IEnumerable<string> filterMatchList) {
        Filter = (filterMatchList != null) ? new List<string>(filterMatchList) : null;
        ClearSpriteCache();
    }

    /// <summary>
    /// A case-sensitive substring test on the file name alone, not the directory.
    /// </summary>
    private bool IsFilterMatch(string filePath) {
        if (Filter == null)
            return true;

        string filename = Path.GetFileName(filePath);
        foreach (var filterMatch in Filter) {
            if (filename.Contains(filterMatch))
                return true;
        }

        return false;
    }

    public Sprite GetNextSprite() {
        // A change is detected by reference, so an edited list that stays the same instance keeps
        // the old cache.
        if (!ReferenceEquals(ImageFilePaths, Content.CurrentFiles)) {
            ImageFilePaths = Content.CurrentFiles;
            ClearSpriteCache();
        }

        // At most one pass, starting at the saved index and wrapping. With files a, b, c and only
        // b matching, the first call caches null for a, returns b and leaves the index at 2. The
        // next call caches null for c, wraps, skips a and returns the cached b.
        for (int i = 0; i < ImageFilePaths.Count; i++) {
            if (iSprite >= ImageFilePaths.Count)
                iSprite = 0;

            var filepath = ImageFilePaths[iSprite];
            // While the list keeps its length, the index advances by one and wraps only at Count.
            // The cache length therefore equals the index here, so Add lands at position iSprite.
            if (Sprites.Count <= iSprite) {
                if (IsFilterMatch(filepath)) {
                    Sprites.Add(LoadSprite(ImageFilePaths[iSprite]));
                } else {
                    Sprites.Add(null);
                }
            }

            var ret = Sprites[iSprite];
            ++iSprite;

            if (ret != null) {
                CurrentSprite = ret;
                CurrentFilePath = filepath;
                return ret;
            }
        }

        CurrentSprite = null;
        CurrentFilePath = null;
        return null;
    }

    private void ClearSpriteCache() {
        Sprites.Clear();
        iSprite = 0;
    }

    private
    Texture2D LoadTexture(string filepath) {
        try {
            var fileData = File.ReadAllBytes(filepath);
            var loadedTexture = new Texture2D(2, 2);
            loadedTexture.filterMode = FilterMode.Trilinear;
            var dt0 = MkUtil.TimeElapsedMs;
            loadedTexture.LoadImage(fileData);  // Load the imagedata into the texture (size is set automatically)
            var dt1 = MkUtil.TimeElapsedMs;
            loadedTexture.Compress(true);  //Needs to be readable!
            var dt2 = MkUtil.TimeElapsedMs;
            loadedTexture.name = Path.GetFileNameWithoutExtension(filepath);
            return loadedTexture;
        }
        catch (Exception ex) {
            // Any failure in reading, decoding or compressing yields null, which the cache then
            // keeps as a skipped entry.
            log.Warn("LoadTexture ", filepath, " threw ", ex);
        }

        return null;                     // Return null if load failed
    }

    private Sprite LoadSprite(string filepath)
    {
        var texture = LoadTexture(filepath);
        if (texture == null) {
            return null;
        }
        // The rect covers the whole texture and the pivot (0.5, 0.5) is its centre.
        Sprite s = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(.5f, .5f));
        s.name = texture.name;
        return s;
    }
}
