/*
 * Derives the tuning of one level from its number alone: how many dots to create, how many start
 * on the circle, the line radius, the rotation delay, the loop type and the ease. Each value comes
 * from modular arithmetic on the number. Above the cap of 1200, the constructor also stores the
 * cap in PlayerPrefs and opens a web page.
 */
using UnityEngine;
using DG.Tweening;

namespace TalroDor.AA
{
    /// <summary>
    /// Serializable, so Unity can show and store these public fields. The constructor replaces each
    /// default below, except lineRadius on levels up to 5.
    /// </summary>
    [System.Serializable]
    public class Level
    {
        public int levelNumber;
        public int numberDotsToCreate;
        public int numberDotsOnCircle;
        public bool rotateRight;
        [Range(0.7f, 1f)]
        public float lineRadius = 1;
        public float rotateDelay = 8;
        public Ease rotateEase = Ease.InCirc;
        public LoopType rotateLoopType = LoopType.Incremental;

        /// <summary>
        /// Cap on level numbers. Half of it splits the loop types, and any level above it is
        /// clamped when saved.
        /// </summary>
        private static int maxLevel = 1200;

        /// <summary>
        /// Rotation axis for the spin: positive z when rotateRight is set, negative z otherwise, so
        /// the sign alone picks the direction.
        /// </summary>
        [HideInInspector]
        public Vector3 rotateVector
        {
            get
            {
                if (rotateRight)
                    return new Vector3(0, 0, 1f);
                else
                    return new Vector3(0, 0, -1f);
            }
        }

        /// <summary>
        /// Levels 1 to 4 use hand-set dot counts, and every later value follows the formulas below.
        /// </summary>
        public Level(int level)
        {
            levelNumber = level;

            if (level == 1)
            {
                numberDotsToCreate = 3;
                numberDotsOnCircle = 0;
            }
            else if (level == 2)
            {
                numberDotsToCreate = 4;
                numberDotsOnCircle = 2;
            }
            else if (level == 3)
            {
                numberDotsToCreate = 5;
                numberDotsOnCircle = 4;
            }
            else if (level == 4)
            {
                numberDotsToCreate = 6;
                numberDotsOnCircle = 5;
            }
            else
            {
                // From level 5 on, created dots cycle from 6 to 15 with the last digit, and circle
                // dots make the total up to 15. Level 7 gives 13 and 2, and level 10 gives 6 and
                // 9.
                numberDotsToCreate = 6 + (level % 10);
                numberDotsOnCircle = 15 - numberDotsToCreate;
            }


            if (level > 5)
            {
                // The radius drops by a tenth per step of level % 5. Level 7 gives 1 - 0.2 = 0.8,
                // and level 10 gives 1.
                lineRadius = 1 - (((float)level % 5)/10);
            }
            // Past level 10, multiples of 3 replace that with one more tenth taken off. Level 12
            // gives 1 - (2 + 1) / 10 = 0.7.
            if (level > 10 && level % 3 < 1)
            {
                lineRadius = 1 - ((float)(level % 5 + 1) /10);
            }

            // Levels 21 to 29 center the delay on 8 and all others on 10. Odd levels subtract
            // level % 3 and even levels add it, so level 23 gives 8 - 2 = 6 and level 8 gives 10 +
            // 2 = 12.
            if (level > 20 && level < 30)
            {
                if (level % 2 == 1)
                {
                    rotateDelay = 8 - (level % 3);
                }
                else
                {
                    rotateDelay = 8 + (level % 3);
                }
            }
            else
            {
                if (level % 2 == 1)
                {
                    rotateDelay = 10 - (level % 3);
                }
                else
                {
                    rotateDelay = 10 + (level % 3);
                }
            }


            // Levels up to 600 loop incrementally and higher ones yoyo. growthOffset shifts the
            // ease bands below by 600 for that second half.
            int growthOffset = 0;
            if (level <= maxLevel / 2)
            {
                rotateLoopType = LoopType.Incremental;
                growthOffset = 0;
            }
            else
            {
                rotateLoopType = LoopType.Yoyo;
                growthOffset = maxLevel / 2;
            }

            //Last Growth ease = 530

            if (level < 30 + growthOffset)
            {
                rotateEase = Ease.Linear;

            }
            else if (level < 50 + growthOffset)
            {
                rotateEase = Ease.Linear;
            }
            else if (level < 70 + growthOffset)
            {
                rotateEase = Ease.InQuad;
            }
            else if (level < 90 + growthOffset)
            {
                rotateEase = Ease.OutCirc;
            }
            else if (level < 110 + growthOffset)
            {
                rotateEase = Ease.InOutQuart;
            }
            else if (level < 130 + growthOffset)
            {
                rotateEase = Ease.InQuint;
            }
            else if (level < 150 + growthOffset)
            {
                rotateEase = Ease.OutSine;
            }
            else if (level < 170 + growthOffset)
            {
                rotateEase = Ease.InOutExpo;
            }
            else if (level < 190 + growthOffset)
            {
                rotateEase = Ease.InCirc;
            }
            else if (level < 210 + growthOffset)
            {
                rotateEase = Ease.OutBounce;
            }
            else if (level < 230 + growthOffset)
            {
                rotateEase = Ease.InOutQuint;
            }
            else if (level < 250 + growthOffset)
            {
                rotateEase = Ease.InExpo;
            }
            else if (level < 270 + growthOffset)
            {
                rotateEase = Ease.OutQuart;
            }
            else if (level < 290 + growthOffset)
            {
                rotateEase = Ease.InOutQuad;
            }
            else if (level < 310 + growthOffset)
            {
                rotateEase = Ease.InSine;
            }
            else if (level < 330 + growthOffset)
            {
                rotateEase = Ease.OutExpo;
            }
            else if (level < 350 + growthOffset)
            {
                rotateEase = Ease.InOutCubic;
            }
            else if (level < 370 + growthOffset)
            {
                rotateEase = Ease.InBounce;
            }
            else if (level < 390 + growthOffset)
            {
                rotateEase = Ease.OutQuint;
            }
            else if (level < 410 + growthOffset)
            {
                rotateEase = Ease.InOutSine;
            }
            else if (level < 430 + growthOffset)
            {
                rotateEase = Ease.InQuart;
            }
            else if (level < 450 + growthOffset)
            {
                rotateEase = Ease.OutQuad;
            }
            else if (level < 470 + growthOffset)
            {
                rotateEase = Ease.InOutCirc;
            }
            else if (level < 490 + growthOffset)
            {
                rotateEase = Ease.InCubic;
            }
            else if (level < 510 + growthOffset)
            {
                rotateEase = Ease.OutCubic;
            }
            else if (level < 530 + growthOffset)
            {
                rotateEase = Ease.InOutBounce;
            }

            //LoopedEaseClamp

            int numberEases = System.Enum.GetValues(typeof(Ease)).Length;
            // The ease cycles through the Ease enum by level number, and the cast treats each
            // index as an enum value. With N values, levels N and 2N both map to index 0.
            int activeEase = level % numberEases;
            rotateEase = (Ease)activeEase;

            // Steps past eases whose names mark elastic or internal values and wraps to index 0
            // past the end. The loop ends because at least one value passes the name check.
            while (rotateEase.ToString().Contains("Elastic") ||
                 rotateEase.ToString().Contains("INTERNAL_Zero") ||
                 rotateEase.ToString().Contains("INTERNAL_Custom"))
            {
                activeEase++;

                if (activeEase >= numberEases)
                {
                    activeEase = 0;
                }
                rotateEase = (Ease)activeEase;
            }

            // Above the cap, both saved level keys are set to 1200 and a web page is opened, each
            // time such a level is constructed.
            if (level > maxLevel)
            {
                PlayerPrefs.SetInt("LEVEL", maxLevel);
                level = maxLevel;

                PlayerPrefs.SetInt("LEVEL_PLAYED", maxLevel);
                Application.OpenURL("http://moregames.example/moregames.php");
            }
        }


        /// <summary>
        /// Single-line dump of every tuning field, suited to logging a generated level.
        /// </summary>
        public override string ToString()
        {
            return "levelNumber = " + levelNumber.ToString()
                + " - numberDotsToCreate = " + numberDotsToCreate.ToString()
                + " - numberDotsOnCircle = " + numberDotsOnCircle.ToString()
                + " - lineRadius = " + lineRadius.ToString()
                + " - rotateDelay = " + rotateDelay.ToString()
                + " - rotateVector = " + rotateVector.ToString()
                + " - rotateEase " + rotateEase.ToString()
                + " - rotateLoopType = " + rotateLoopType.ToString()
                ;
        }
    }
}
