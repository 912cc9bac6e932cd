/*
 * Draws a debug strip of timing bars that share one millisecond-to-pixel scale across a graph
 * panel. Set is called per sample; it records the clock buffer and the time since the last
 * executed turn into samplers, and moves marker images to the last, minimum and maximum values.
 * Set also stores the game, and only after that does Update show the server ping and the average
 * and maximum turn execution time. Init runs lazily from both entry points, so whichever comes
 * first finds the child objects.
 */
using System;
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.Gve;
using Mk.Common.GveInterface;
using Mk.Common.Util;
using UnityEngine;
using UnityEngine.UI;

public class GveUI_DbgClock : MonoBehaviour
{
    private const int GraphBufferMsMin = 0;
    private const int GraphBufferMsMax = 1000;
    private const int SampleHistorySeconds = 10;

    private static readonly MkLog log = new MkLog(typeof(GveUI_DbgClock));

    /// <summary>
    /// Guards Init so the lookups and clones run once.
    /// </summary>
    private bool initDone;

    private Text TextBufferMs, TextExcessiveBufferMs, TextMinRestartMs, TextExecuteTurnMs;
    private Text TextClientPingMs, TextServerPingMs;

    private Image ImageBufferMs, ImageBufferMsMin, ImageBufferMsMax;
    private Image ImageExcessiveBufferMs, ImageMinRestartMs;
    private Image ImageClientPingMs, ImageServerPingMs;
    private Image ImageTLastExecuteTurn, ImageTLastExecuteTurnMax;

    private float width;
    private float scaleBufferMsToWidth;

    private MkGame game;

    private readonly MkSamplerInt sampleDTLastExecuteTurn = new MkSamplerInt(300);
    private readonly MkSamplerInt sampleBufferMs = new MkSamplerInt(300);

    void Init() {
        if (initDone) {
            return;
        }
        initDone = true;

        TextBufferMs = GveUtil.FindChildComponent<Text>(gameObject, "TextBufferMs");
        TextExecuteTurnMs = GveUtil.FindChildComponent<Text>(gameObject, "TextExecuteTurnMs");
        TextClientPingMs = GveUtil.FindChildComponent<Text>(gameObject, "TextClientPingMs");
        TextServerPingMs = GveUtil.FindChildComponent<Text>(gameObject, "TextServerPingMs");
        TextBufferMs.gameObject.SetActive(false);
        TextExecuteTurnMs.gameObject.SetActive(false);
        TextClientPingMs.gameObject.SetActive(false);
        TextServerPingMs.gameObject.SetActive(false);

        var panelGraph = GveUtil.FindChild(gameObject, "PanelGraph");
        ImageBufferMs = GveUtil.FindChildComponent<Image>(panelGraph, "ImageBufferMs");
        ImageExcessiveBufferMs = GveUtil.FindChildComponent<Image>(panelGraph, "ImageExcessiveBufferMs");
        ImageMinRestartMs = GveUtil.FindChildComponent<Image>(panelGraph, "ImageMinRestartMs");
        ImageTLastExecuteTurn = GveUtil.FindChildComponent<Image>(panelGraph, "ImageTLastExecuteTurn");
        ImageClientPingMs = GveUtil.FindChildComponent<Image>(panelGraph, "ImageClientPingMs");
        ImageServerPingMs = GveUtil.FindChildComponent<Image>(panelGraph, "ImageServerPingMs");
        ImageClientPingMs.gameObject.SetActive(false);

        // Clones of existing bars act as extra markers for the extremes. They are drawn 7 wide,
        // against 5 for the live bars.
        ImageTLastExecuteTurnMax = GveUtil.CloneGraphic(ImageTLastExecuteTurn.gameObject).GetComponent<Image>();
        ImageBufferMsMin = GveUtil.CloneGraphic(ImageBufferMs.gameObject).GetComponent<Image>();
        ImageBufferMsMax = GveUtil.CloneGraphic(ImageBufferMs.gameObject).GetComponent<Image>();

        RectTransform rt = (RectTransform)panelGraph.transform;
        this.width = rt.rect.width;
        // With a 400 pixel panel this is 0.4 pixels per ms, so the graph spans 0 to 1000 ms.
        this.scaleBufferMsToWidth = width / GraphBufferMsMax;
    }

    /// <summary>
    /// Values above 1000 ms pin to the right edge. At scale 0.4, 250 ms maps to 100 and 1500 ms
    /// maps to 400.
    /// </summary>
    float MsToPosition(long ms) {
        return Math.Min(ms, GraphBufferMsMax) * scaleBufferMsToWidth;
    }

    public void Set(MkGame game, MkClockSync clockSync, long TLastExecuteTurn) {
        Init();

        this.game = game;

        sampleBufferMs.Add(clockSync.BufferMs);
        // Each marker is placed by its left inset within the panel and has a fixed width.
        ImageBufferMs.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, MsToPosition(sampleBufferMs.Last), 5);
        ImageBufferMsMin.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, MsToPosition(sampleBufferMs.Min), 7);
        ImageBufferMsMax.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, MsToPosition(sampleBufferMs.Max), 7);
        ImageExcessiveBufferMs.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, MsToPosition(clockSync.MinBufferMs), 5);
        // ImageMinRestartMs is hidden on every sample.
        ImageMinRestartMs.gameObject.SetActive(false);

        // The elapsed time since the turn timestamp passed in, narrowed to int.
        int DtLastExecuteTurn = (int)(MkUtil.TimeElapsedMs - TLastExecuteTurn);
        sampleDTLastExecuteTurn.Add(DtLastExecuteTurn);
        ImageTLastExecuteTurn.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, MsToPosition(DtLastExecuteTurn), 5);
        ImageTLastExecuteTurnMax.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, MsToPosition(sampleDTLastExecuteTurn.Max), 7);
        TextBufferMs.text = Pad4Digits((int)Math.Round(sampleBufferMs.Average)) + " " + Pad4Digits(sampleBufferMs.Max);
        TextBufferMs.gameObject.SetActive(true);
    }

    void Update() {
        Init();

        if (game != null) {
            // A ping of 0 leaves the bar and the text as they were.
            int ping = PhotonNetwork.GetPing();
            if (ping != 0) {
                ImageServerPingMs.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, ping * scaleBufferMsToWidth, 5);
                TextServerPingMs.text = Pad4Digits(ping);
                TextServerPingMs.gameObject.SetActive(true);
            }

            float averageExecuteTurnMs = game.ExecuteTurnTime.Average;
            // The text stays hidden while the average is exactly 0.
            if (averageExecuteTurnMs != 0f) {
                TextExecuteTurnMs.text = Pad4Digits((int)Math.Round(averageExecuteTurnMs)) + " " + Pad4Digits(game.ExecuteTurnTime.Max);
                TextExecuteTurnMs.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Adds two spaces for each missing digit below four. For example, 7 becomes six spaces
    /// followed by "7", while 1234 and longer values stay as they are.
    /// </summary>
    private string Pad4Digits(int v) {
        var s = v.ToString();
        for (int i = s.Length; i < 4; i++)
            s = "  " + s;
        return s;
    }
}
