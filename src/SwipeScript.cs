/*
 * Turns a quick single-finger flick into one of four tile moves on the GameController found on the
 * same object. Update reads every touch each frame, records the start time and position on Began,
 * and on Ended tests the gesture's duration and length. A gesture that qualifies is turned into an
 * angle and sent to the matching move call.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SwipeScript : MonoBehaviour
{

    Vector2 fingerStartPos = Vector2.zero;
    float fingerStartTime = 0  ;
    /// <summary>
    /// Touch positions are in screen pixels, so a swipe must travel more than 50 pixels and end
    /// within half a second of its start.
    /// </summary>
    float minSwipeDist = 50;
    float maxSwipeTime = 0.5f ;
    /// <summary>
    /// One start time, start position and flag are shared by all touches, so a second finger
    /// touching down overwrites the first finger's start.
    /// </summary>
    bool isSwipe;

    GameController gc;
    void Awake()
    {
        gc = GetComponent<GameController>();
    }
    void Update()
    {
        if (Input.touchCount > 0)
        {
            // While a UI object is selected, touches are skipped entirely, including Began, so no
            // swipe starts or finishes.
            if (EventSystem.current.currentSelectedGameObject != null) return;
            foreach (Touch touch in Input.touches)
            {
                switch (touch.phase)
                {
                    case TouchPhase.Began:
                        isSwipe = true;
                        fingerStartTime = Time.time;
                        fingerStartPos = touch.position;
                        break;
                    case TouchPhase.Canceled:
                        isSwipe = false;
                        break;
                    case TouchPhase.Ended:
                        float gestureTime = Time.time - fingerStartTime;
                        float gestureDist = (touch.position - fingerStartPos).magnitude;
                        if (isSwipe && gestureTime < maxSwipeTime && gestureDist > minSwipeDist)
                        {
                            // x and y are swapped on purpose: Atan2 of the horizontal over the
                            // vertical gives degrees clockwise from straight up, with up at 0,
                            // right at 90 and left at -90.
                            float x = touch.position.y - fingerStartPos.y;
                            float y = touch.position.x - fingerStartPos.x;
                            float angle = 180 / Mathf.PI * Mathf.Atan2(y, x);
                            // Adds 360 so negatives wrap, and subtracts 45, which moves each band.
                            // Raw 0 to 90 maps to Up, 90 to 180 to Right, 180 to 270 to Down and
                            // the rest to Left. Example: a swipe up and to the right at raw 45
                            // becomes 0 and moves up, while one up and to the left at raw -45
                            // becomes 270 and moves left.
                            angle = (360 + angle - 45) % 360;
                            if ((angle >=315 && angle < 360) || (angle >= 0 && angle < 45)) {
                                gc.MoveTilesUp();
                                    
                            }
                            else if (angle >= 45 && angle < 135) {
                                gc.MoveTilesRight();
                                   
                            }
                            else if (angle >= 135 && angle < 225) 
                            {
                                gc.MoveTilesDown();
                                   
                            }
                            else {
                                gc.MoveTilesLeft();
                                   
                            }

                        }
                        break;
                }
            }
        }
        
    }
}
