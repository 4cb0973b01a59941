/*
 * Cinematic camera that turns its yaw toward a target every frame. Once started from the keypad,
 * it also slides toward a target position and blends its rotation toward set Euler angles. Keypad
 * plus and minus start and pause the slide; multiply and divide start and pause the turn. Both
 * progress values only ever grow, so pausing holds the camera where it is.
 */
using Holoville.HOTween;
using UnityEngine;
using Holoville.HOTween.Core;

[RequireComponent(typeof(Camera))]
public class CameraLookAtCinematic : MonoBehaviour
{
    //слежение
    [Header("Слежение")]
    public Transform target;
    //наезд
    [Header("Наезд")]
    public bool move;                          //Переменная для запуска движения камеры
    public Transform targetPos;                //Позиция, к которой нужно переместить камеру
    private Vector3 startPos;
    private float fraction;
    //поворот
    [Header("Поворот")]
    public bool rotate;
    public float targetX;
    public float targetY;
    public float targetZ;
    private float turnFraction;
    private Vector3 startRot;
    public float rotationDamping = 3f;
    public float speed = 0.2F;
    public float turnSpeed = 0.3F;


    void Start()
    {
        // The start pose is captured once, and both blends always run from it rather than from the
        // current pose.
        startPos = transform.position;
        startRot = transform.localRotation.eulerAngles;
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.KeypadPlus))
        {
            move = true;
        }
        if (Input.GetKey(KeyCode.KeypadMinus))
        {
            move = false;
        }


        if (Input.GetKey(KeyCode.KeypadMultiply))
        {
            rotate = true;
        }

        if (Input.GetKey(KeyCode.KeypadDivide))
        {
            rotate = false;
        }


        //Вращение
        if (target != null)
        {
            var rotation = Quaternion.LookRotation(target.position - transform.position);
            var y = rotation.eulerAngles.y;

            // Example: a target yaw of 10 with a current yaw of 350 differs by 340. The current
            // yaw becomes -10, so the blend crosses 0 instead of swinging back through 180.
            var yS = transform.rotation.eulerAngles.y;

            //Проверяем на граничные значения (чтобы камера переходила с 360 на 0 эффектно)
            if (y - yS > 180) { yS = 360 + yS; }
            else
                if (yS - y > 180) { yS = yS - 360; }

            //Размываем желаемую координату поворота
            var yh = Mathf.Lerp(yS, y, rotationDamping * 2 * Time.deltaTime);

            //Подставляем координату в переменную-вектор, чтобы не вращать вокруг сразу трех осей
            Vector3 v = transform.rotation.eulerAngles;
            // Only yaw changes. The factor rotationDamping * 2 * deltaTime is about 0.1 at the
            // default 3 and 60 fps, so each frame closes roughly a tenth of the gap.
            v.y = yh;

            transform.rotation = Quaternion.Euler(v);
        }


        //камера едет
        if (move && targetPos != null && fraction < 1)
        {
            // At a speed of 0.2 the slide takes about 5 seconds. Vector3.Lerp clamps the fraction,
            // so the last step lands exactly on the target.
            fraction = fraction + Time.deltaTime * speed;
            transform.position = Vector3.Lerp(startPos, targetPos.position, fraction);
        }


        //наезд поворота
        if (rotate && turnFraction < 1)
        {
            turnFraction = turnFraction + Time.deltaTime * turnSpeed;
            // Runs after the look-at step, so while turning it overrides the yaw set above. Angles
            // blend per component.
            transform.rotation = Quaternion.Euler(Vector3.Lerp(startRot, new Vector3(targetX, targetY, targetZ), turnFraction));
        }
    }
}
