/*
 * Shows the black-hole panel once the game's soft stage id passes 2.5, shrinking it from double
 * size to normal as the id reaches 3. The panel shows stage 3's level and tints the recreate
 * button by whether that level meets the required critical mass. Recreate applies the same test:
 * it shows a failure dialog below the requirement, and otherwise a confirm dialog that restarts
 * the game on yes.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBlackHole : MonoBehaviour {
    public RectTransform Contents;

    public Text   TXT_Level;

    public Button BTN_Recreate;
    public DLG_Confirm DLG_FailRecreate;
    public DLG_Confirm DLG_ConfirmRecreate;

    public Color Recreate_DisabledColor = new Color(1,0.5f,0.5f,0.5f);
    public Color Recreate_EnabledColor  = Color.white;

    public Game Game {
        get {
            return Scene.Instance.Game;
        }
    }

    public int ReqRecreateLevel {
        get {
            return Game.GameStats.RequiredCriticalMass;
        }
    }

    public void Update() {
        float  i = Game.GetStageSoftId();
        float fi = Mathf2.Unlerp(2.5f, 3f, i);

        Contents.gameObject.SetActive(fi>0);

        if (Contents.gameObject.activeInHierarchy) {
            // Scale is the inverse of a lerp from 0.5 to 1. For example, fi 0.5 gives 0.75, and
            // the scale becomes about 1.33.
            Contents.localScale = Vector3.one / Mathf.Lerp(0.5f, 1, fi);

            StageBlackHole bh = (Game.Stages[3] as StageBlackHole);


            TXT_Level.text = "Level: " + bh.Level;


            if (BTN_Recreate!=null) {
                ColorBlock bc = BTN_Recreate.colors;
                bc.normalColor = bh.Level < ReqRecreateLevel ? Recreate_DisabledColor : Recreate_EnabledColor;
                BTN_Recreate.colors = bc;
            }
        }
    }

    static System.Action<bool> qr;
    public void Recreate() {
        StageBlackHole bh = (Game.Stages[3] as StageBlackHole);

        if (bh.Level < ReqRecreateLevel) {
            // The failure dialog's result is ignored.
            DLG_FailRecreate.Show((_)=>{
            });
        } else {
            DLG_ConfirmRecreate.Show((bool r)=> {
                if (r) {
                    Game.RestartGame();
                }
            });
        }
    }
}
