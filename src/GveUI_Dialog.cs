/*
 * Shows a modal message box with an OK button and an optional Cancel button on the topmost canvas,
 * and reports the choice through a callback. Create queues work for the Unity main thread that
 * instantiates the dialog prefab, parents it to the canvas and fills the new component's fields.
 * Unity calls Start later, before the first Update, so those fields are set by then. Start binds
 * the buttons, writes the message and registers a back-key handler with the game controller. Both
 * buttons and the back key end in OnClose, which unregisters that handler and destroys the object.
 */
using System;
using Mk.Common;
using Mk.Common.Gve;
using Mk.Common.GveInterface;
using Mk.Common.Server;
using UnityEngine;
using UnityEngine.UI;

public class GveUI_Dialog : MonoBehaviour
{
    private static readonly MkLog log = new MkLog(typeof(GveUI_Dialog));

    /// <summary>
    /// Holds the canvas that dialogs are parented to, along with its RectTransform, and maps
    /// rectangles into that canvas's space.
    /// </summary>
    public class Context
    {
        public readonly Canvas TopCanvas;
        public readonly RectTransform TopCanvasRectTransform;

        public const float DefaultCanvasScalerHeight = 800;
        public const float DefaultCanvasScalerWidth_16_9 = 1422;
        public const float DefaultCanvasScalerWidth_4_3 = 1066.5f;
        public Context(Canvas TopCanvas) {
            this.TopCanvas = TopCanvas;
            TopCanvasRectTransform = TopCanvas.GetComponent<RectTransform>();
        }
        public Context(GameObject childOfCanvas) {
            // GetComponentInParent<Canvas>() returns a disabled canvas
            Canvas Canvas = null;
            // The walk does not stop at the first hit. Each canvas found replaces the previous
            // one, so the outermost canvas up to the root wins, and GetComponent also returns
            // canvases that are disabled.
            for (var p = childOfCanvas.transform; !ReferenceEquals(p,null); p = p.parent) {
                var c = p.GetComponent<Canvas>();
                if (c != null) {
                    Canvas = c;
                }
            }
            // A hierarchy with no canvas at all cannot host a dialog.
            if (Canvas == null)
                throw new InvalidOperationException("Create Dialog Context, did not find Canvas");
            TopCanvas = Canvas;
            TopCanvasRectTransform = TopCanvas.GetComponent<RectTransform>();
        }

        /// <summary>
        /// These scratch buffers are shared by every call on this Context. localCorners must have
        /// at least four elements.
        /// </summary>
        private readonly Vector3[] tmpWorldCorners = new Vector3[4];
        private readonly Vector2[] tmpScreenCorners = new Vector2[4];

        /// <summary>
        /// The corners of rt in the top canvas's local space, for a screen-space overlay canvas,
        /// where world and screen points are the same; overlayRect spans them and
        /// overlayBoundsRect is the canvas's own rect.
        /// </summary>
        public void OverlayRectTransformCornersToCanvasLocal(RectTransform rt, Vector2[] localCorners, out Rect overlayRect, out Rect overlayBoundsRect) {
            rt.GetWorldCorners(tmpWorldCorners);
            for (int i = 0; i < 4; i++) {
                // The conversion from Vector3 to Vector2 drops z, and the null camera matches an
                // overlay canvas.
                tmpScreenCorners[i] = tmpWorldCorners[i];
                RectTransformUtility.ScreenPointToLocalPointInRectangle(TopCanvasRectTransform, tmpScreenCorners[i], null, out localCorners[i]);
            }
            // GetWorldCorners starts at the bottom left and goes clockwise, so corner 2 is the top right.
            overlayRect = new Rect(localCorners[0].x, localCorners[0].y, localCorners[2].x - localCorners[0].x, localCorners[2].y - localCorners[0].y);
            overlayBoundsRect = TopCanvasRectTransform.rect;
        }
    }

    public delegate void OnDialogClosed(bool isOk);

    private MkUIString message;
    private object[] messageArgs;
    private MkUIString okLabel, cancelLabel;
    private OnDialogClosed onDialogClosed;

    private Text TextLabelMessage;
    private GveUI_TextButton TextButtonOK, TextButtonCancel;
    private GveGameController onBackController;

    /// <summary>
    /// Every overload routes to Create with OK as the label. A null cancel label hides the Cancel
    /// button.
    /// </summary>
    public static void CreateOk(Context context, MkUIString message, params object[] messageArgs) {
        Create(context, Mks.OK, null, null, message, messageArgs);
    }
    public static void CreateOk(Context context, OnDialogClosed onDialogClosed, MkUIString message, params object[] messageArgs) {
        Create(context, Mks.OK, null, onDialogClosed, message, messageArgs);
    }
    public static void CreateOkCancel(Context context, OnDialogClosed onDialogClosed, MkUIString message, params object[] messageArgs) {
        Create(context, Mks.OK, Mks.Cancel, onDialogClosed, message, messageArgs);
    }
    public static void Create(Context context, MkUIString okLabel, MkUIString cancelLabel, OnDialogClosed onDialogClosed, MkUIString message, params object[] messageArgs) {
        GveGameController.QueueUnityMainThreadActionStatic(new MkLogin.MkUnityQueuedAction(() =>
        {
            // This is checked when the queued action runs, not when Create is called, so the
            // exception surfaces on the main thread.
            if (!context.TopCanvas.isActiveAndEnabled) {
                throw new InvalidOperationException("Create Dialog, Canvas is not active");
            }

            var instance = GveGameController.GetUIInstance("Panel/PanelDialog");
            instance.transform.SetParent(context.TopCanvas.gameObject.transform, false);

            var dialog = instance.AddComponent<GveUI_Dialog>();
            dialog.message = message;
            dialog.messageArgs = messageArgs;
            dialog.okLabel = okLabel;
            dialog.cancelLabel = cancelLabel;
            dialog.onDialogClosed = onDialogClosed;
        }));
    }

    private void Start()
    {
        TextLabelMessage = GveUtil.FindComponent<Text>(gameObject, "TextLabelMessage");
        TextButtonOK = GveUI_TextButton.InitInstance(GveUtil.FindGameObject(gameObject, "TextButtonOK"), new GveUI_ImageButton.SimpleButtonHandler(OnClickOK), null);
        TextButtonCancel = GveUI_TextButton.InitInstance(GveUtil.FindGameObject(gameObject, "TextButtonCancel"), new GveUI_ImageButton.SimpleButtonHandler(OnClickCancel), null);
        // When arguments are given, the message goes through Format; otherwise the plain value V
        // is shown.
        TextLabelMessage.text = (messageArgs != null && messageArgs.Length > 0) ? message.Format(messageArgs) : message.V;

        TextButtonOK.SetText(okLabel);
        if (cancelLabel != null) {
            TextButtonCancel.SetText(cancelLabel);
        }
        else {
            TextButtonCancel.gameObject.SetActive(false);
        }

        // The controller held here is the one the handler is removed from in OnClose.
        onBackController = GveGameController.GetGameController();
        if (onBackController != null) {
            onBackController.OnBackHandlerAdd(OnBack);
        }
    }
    private void Update() {
    }

    private bool OnBack() {
        // The back key acts as Cancel when that button is visible, otherwise as OK, and returns
        // true in both cases.
        if (TextButtonCancel.gameObject.activeSelf) {
            OnClickCancel();
        }
        else {
            OnClickOK();
        }
        return true;
    }

    /// <summary>
    /// The callback fires before the dialog is torn down, with true for OK and false for Cancel.
    /// </summary>
    private void OnClickOK() {
        if (onDialogClosed != null) {
            onDialogClosed(true);
        }
        OnClose();
    }

    private void OnClickCancel() {
        if (onDialogClosed != null) {
            onDialogClosed(false);
        }
        OnClose();
    }

    /// <summary>
    /// Removing the handler first keeps the controller from calling OnBack on a destroyed dialog.
    /// Nulling it makes a second OnClose skip the removal.
    /// </summary>
    private void OnClose() {
        if (onBackController != null) {
            onBackController.OnBackHandlerRemove(OnBack);
            onBackController = null;
        }

        Destroy(gameObject);
    }
}
