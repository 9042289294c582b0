/*
 * Drives one pooled tile: it restores the tile's state when the tile is taken from a pool, and
 * animates its child sprite with DOTween. Moving a tile slides the sprite only. An upgrade or a
 * vanish slides the tile object, returns one or both tile objects to pools keyed by level, and
 * then shows the points as floating text from pool 9999.
 */
using UnityEngine;
using DG.Tweening;

public class Tile : MonoBehaviour
{
    public int level;
    public bool upgraded = false;
    Transform spriteObj;
    int realLevel;    
    Vector3 upgradeScale = new Vector3(0.15f, 0.15f, 0.15f);
    void Awake()
    {
        spriteObj = transform.GetChild(0);
        // level set in the prefab is kept here so OnEnable can restore it each time the pooled
        // tile is reused.
        realLevel = level;
    }
    void OnEnable()
    {
        level = realLevel;
        upgraded = false;
        // Puts the sprite back at world origin, undoing any offset left from its previous use.
        spriteObj.position = Vector3.zero;

    }
    
    public void MoveTo(Vector3 dest)
    { 
        spriteObj.DOMove(dest, GameController.kAnimationSpeed);
    }
    public void UpgradeTo(Vector3 dest, int currentLevel, GameObject currentTile, int nextLevel, GameObject nextTile, int scoreVal)
    {        
        // The sprite stays hidden while the tile object slides. In the callback, nextTile returns
        // to its own level's pool and currentTile to its pool, and then the sprite's scale is
        // reset before the punch, so repeated punches do not compound.
        spriteObj.gameObject.SetActive(false);
        currentTile.transform.DOMove(dest, GameController.kAnimationSpeed).OnComplete(()=> {
            spriteObj.gameObject.SetActive(true);
            FastPoolManager.GetPool(nextLevel).FastDestroy(nextTile);
            FastPoolManager.GetPool(currentLevel).FastDestroy(currentTile);
            spriteObj.transform.localScale = Vector3.one;
            spriteObj.DOPunchScale(upgradeScale, GameController.kAnimationSpeed, 1).OnComplete( ()=> {
                spriteObj.transform.localScale = Vector3.one; });
            ShowPoints(nextTile.transform.position, scoreVal); });
        // Set as soon as the upgrade starts, not when its animation completes.
        upgraded = true;
    }
    public void VanishTo(Vector3 dest, int currentLevel, GameObject currentTile, GameObject nextTile, int scoreVal)
    {   
        // Both tiles shrink to zero after a 0.1 second slide, and both go back to the currentLevel
        // pool, since a vanish pairs tiles of the same level.
        currentTile.transform.DOMove(dest, 0.1f).OnComplete(() => {
            nextTile.GetComponent<Tile>().SpriteObj.DOScale(0, .15f);
            currentTile.GetComponent<Tile>().SpriteObj.DOScale(0, .15f)
            .OnComplete(()=> {
                FastPoolManager.GetPool(currentLevel).FastDestroy(currentTile);
                FastPoolManager.GetPool(currentLevel).FastDestroy(nextTile); 
           ShowPoints(nextTile.transform.position, scoreVal); });
            });
    }
    public void ShowPoints(Vector3 dest, int score)
    {
        // Raises the label toward the camera to z -5 and nudges it left and up from the tile
        // position.
        dest.z = -5; dest.x -= 0.15f; dest.y += 0.25f;
        GameObject obj = FastPoolManager.GetPool(9999).FastInstantiate();        
        obj.transform.position = dest;        
        obj.GetComponent<TextFloatGone>().SetNum(score);        
    }
    public Transform SpriteObj { get { return spriteObj; } }

}
