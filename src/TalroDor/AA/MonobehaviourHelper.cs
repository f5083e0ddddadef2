/*
 * Base class that gives subclasses lazy access to four scene objects. Each getter searches the
 * scene with FindObjectOfType on first use and caches the result in its backing field. A null
 * result is not cached, so the search repeats on each access until such an object exists.
 */
using UnityEngine;

namespace TalroDor.AA
{
    public class MonobehaviourHelper : MonoBehaviour
    {
        LevelManager _levelManager;
        public LevelManager levelManager
        {
            get
            {
                // Unity's overloaded null check also treats a destroyed cached object as null, so
                // it is looked up again.
                if (_levelManager == null)
                {
                    _levelManager = FindObjectOfType<LevelManager>();
                }
                return _levelManager;
            }
        }

        Constant _constant;
        public Constant constant
        {
            get
            {
                if (_constant == null)
                {
                    _constant = FindObjectOfType<Constant>();
                }
                return _constant;
            }
        }


        IntroMenu _introMenu;
        public IntroMenu introMenu
        {
            get
            {
                if (_introMenu == null)
                {
                    _introMenu = FindObjectOfType<IntroMenu>();
                }
                return _introMenu;
            }
        }

        SoundManager _soundManager;
        public SoundManager soundManager
        {
            get
            {
                if (_soundManager == null)
                {
                    _soundManager = FindObjectOfType<SoundManager>();
                }
                return _soundManager;
            }
        }
    }
}
