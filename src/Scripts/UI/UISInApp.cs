/*
 * Shop tab for in-app items, plus static helpers that item rows share for glow pulsing, buy-button
 * colouring and the upgrade transition. RefreshList shows the restore and code panels only where
 * they apply. SubmitCode redeems a typed code through the purchase manager, and RestorePurchases
 * explains any failure in a dialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class UISInApp : UIShop
{
    public const float PrereqPanelOffset = 40;

    public InputField CodeField;
    public DLG_MessageBox DLG_RestoreFailed;
    public DLG_MessageBox DLG_CodeDialog;
    public DLG_MessageBox DLG_CodeFailedDialog;

    public RectTransform RestorePurchasesPanel;
    public RectTransform CodePurchasesPanel;

    public override void RefreshList()
    {
        RestorePurchasesPanel.gameObject.SetActive(PurchaseManager.PlatformSupportsRestore(Application.platform));
        // The code panel is hidden on iPhone and macOS players.
        CodePurchasesPanel.gameObject.SetActive(Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.OSXPlayer);
        base.RefreshList();
    }

    public void SubmitCode()
    {
        // Codes are matched trimmed and upper-cased, so " bonus5 " looks up BONUS5.
        string code = (CodeField.text ?? string.Empty).Trim().ToUpperInvariant();

        var pmanager = Scene.Instance.Purchases;

        var item = pmanager.GetCodeItem(code);
        if (item != null)
        {
            if (item.AvailableForPurchase)
            {
                DLG_CodeDialog.Show("Success", "You have successfully unlocked content!");
                Analytics.CustomEvent("Code", new Dictionary<string, object> { { "code", code } });
                pmanager.NotifyPurchase(item, "code");
            }
            else
            {
                DLG_CodeDialog.Show("Code used", "This item has already been unlocked.");
            }
            // The field is cleared only for a known code; a mistyped one stays for editing.
            CodeField.text = string.Empty;
        }
        else
        {
            // The hint depends on the input: a non-empty unknown code suggests a typo, an empty
            // one suggests BONUS5 until that code has a purchase, and after that points online.
            DLG_CodeFailedDialog.Show(
                "Invalid code",
                !string.IsNullOrEmpty(code) ? "The code entered may be typed incorrectly." :
                pmanager.GetCodeItem("BONUS5").PurchaseCount == 0 ? "Try BONUS5" :
                "Looking for more codes? See if you can find them online.");
        }
    }

    public void RestorePurchases()
    {
        var pmanager = Scene.Instance.Purchases;
        bool r = pmanager.RestorePurchases();
        if (!r)
        {
            // Reasons are checked in order: the platform cannot restore, purchasing is not
            // initialised, otherwise a generic error.
            DLG_RestoreFailed.Show(
                "Restore failed",
                !PurchaseManager.PlatformSupportsRestore(Application.platform) ? "Cannot restore purchases on " + Application.platform :
                !pmanager.IsPurchasingInitialised() ? "Check your internet connection and try again" :
                "An error occured, try again later");
        }
    }

    public void OpenTwitterFailedCode()
    {
        UIMenu.OpenTwitter("code");
    }

    public static void UpdateGlow(Transform glowTransform, bool enabled)
    {
        if (glowTransform != null)
        {
            glowTransform.gameObject.SetActive(enabled);
            var img = glowTransform.GetComponent<Image>();
            // et runs 0 to 1 every 2 seconds. Alpha = 0.7 - 0.3cos(2π√et) is 0.4 at et 0, peaks at
            // 1.0 when et is 0.25 (0.5 s in), then falls back to 0.4 over the remaining 1.5 s.
            // Because it follows Time.time, every glow pulses in step.
            float et = ((Time.time / 2) % 1);
            img.color = img.color.SetA(0.7f - 0.3f * Mathf.Cos(2 * Mathf.PI * Mathf.Sqrt(et)));
        }
    }

    /// <summary>
    /// NormalColor defaults to Color.clear, which marks it as not yet captured.
    /// </summary>
    public struct BuyButtonData
    {
        public Color NormalColor;
    }

    public static void UpdateBuyButtonEnabled(Button button, string currency, bool complete, bool canBuy, ref BuyButtonData data)
    {
        bool isFreeCurrency = currency == "claim" || currency == "free";

        Image buttonImg = (Image)button.targetGraphic;
        // The button's own colour is captured on the first call and reused whenever it is buyable.
        if (data.NormalColor == Color.clear)
        {
            data.NormalColor = buttonImg.color;
        }

        // Priority: complete is pale green, free or claim is cream, affordable keeps the original
        // colour, and anything else is faded red.
        buttonImg.color =
            complete ? new Color(0.5f, 1, 0.5f, 0.5f) :
            isFreeCurrency ? new Color(1, 0.95f, 0.8f, 1) :
            canBuy ? data.NormalColor :
            new Color(1, 0.3f, 0.3f, 0.5f);
        // Only completion disables the button; an unaffordable one stays clickable, so a click
        // still reaches the buy logic, such as the coin shortfall dialog.
        button.interactable = !complete;
    }

    public static void UpdateBuyButton(Button button, Text text, Image ico, ColorBlock initialColours, string currency, bool complete, bool canBuy, Sprite icon, ref BuyButtonData data)
    {
        UpdateBuyButtonEnabled(button, currency, complete, canBuy, ref data);

        bool showIco = false;
        if (complete)
        {
            showIco = false;
        }
        else
        {
            ico.sprite = icon;
            showIco = ico.sprite != null;
        }

        // Layout is touched only when icon visibility flips; with an icon the label starts 108
        // units in and left-aligns beside it.
        if (showIco != ico.enabled)
        {
            ico.enabled = showIco;

            var rt = text.transform as RectTransform;
            rt.offsetMin = showIco ? new Vector2(108, 0) : Vector2.zero;
            text.alignment = showIco ? TextAnchor.MiddleLeft : TextAnchor.MiddleCenter;
        }
    }


    /// <summary>
    /// Nests the replaced row inside the new one, stretched to fill it, at sibling index 1 so it
    /// sits just after the first child.
    /// </summary>
    public static void AppendPrevious(RectTransform prevTrans, RectTransform transform)
    {
        prevTrans.SetParent(transform, false);
        prevTrans.anchorMin = new Vector2(0, 0);
        prevTrans.anchorMax = new Vector2(1, 1);
        prevTrans.offsetMin = new Vector2(0, 0);
        prevTrans.offsetMax = new Vector2(0, 0);
        prevTrans.SetSiblingIndex(1);
    }

    /// <summary>
    /// Drives the upgrade transition for plerp 0 to 1: the old panel's left offset slides from 40
    /// to 0, the old row shrinks to 13/15 scale and tints from grey to green, and the new panel's
    /// anchors move in from one width to the right. At plerp 0.5 the offset is 20 and the scale is
    /// about 0.933.
    /// </summary>
    public static void UpdatePrereqPanel(float plerp, RectTransform prevTrans, RectTransform prevPanelTrans, RectTransform panelTrans)
    {
        // The offset is adjusted only while it is positive; once it reaches 0 it is left alone.
        if (prevPanelTrans.offsetMin.x > 0)
        {
            float targ = Mathf.LerpUnclamped(UISInApp.PrereqPanelOffset, 0, plerp);
            float delta = targ - prevPanelTrans.offsetMin.x;
            prevPanelTrans.offsetMin += new Vector2(delta, 0);
            prevPanelTrans.offsetMax += new Vector2(delta, 0);
        }

        float pScale = 13.0f / 15;
        prevTrans.localScale = Vector3.one * Mathf.LerpUnclamped(1, pScale, plerp);

        Image prevBgImg = prevPanelTrans.GetComponent<Image>();
        if (prevBgImg != null)
        {
            prevBgImg.color = Color.LerpUnclamped(new Color(0.8f, 0.8f, 0.8f, 1), new Color(107.0f / 255.0f, 255.0f / 255.0f, 114.0f / 255.0f, 1), plerp);
        }

        panelTrans.anchorMin = Vector2.LerpUnclamped(new Vector2(1, 0), new Vector2(0, 0), plerp);
        panelTrans.anchorMax = Vector2.LerpUnclamped(new Vector2(2, 1), new Vector2(1, 1), plerp);
    }
}
