/*
 * Shows one of three child objects, Full, Half or Destroyed, to reflect how much of a wall's HP
 * remains. The object lookups are cached.
 */
using UnityEngine;
using Jalriren.VO;

namespace Scenes.WorldMap
{
    public class WallIcon : MonoBehaviour
    {
        //--------------------------------------------------
        // Fields

        private GameObject _fullGO;
        /// <summary>
        /// The child is found by name on first use and cached; later reads reuse it unless the
        /// cached object is null again.
        /// </summary>
        private GameObject fullGO
        {
            get
            {
                if (_fullGO == null)
                {
                    _fullGO = this.FindDeep("Full", true);
                }

                return _fullGO;
            }
        }

        private GameObject _halfGO;
        private GameObject halfGO
        {
            get
            {
                if (_halfGO == null)
                {
                    _halfGO = this.FindDeep("Half", true);
                }

                return _halfGO;
            }
        }
        private GameObject _destroyedGO;
        private GameObject destroyedGO
        {
            get
            {
                if (_destroyedGO == null)
                {
                    _destroyedGO = this.FindDeep("Destroyed", true);
                }

                return _destroyedGO;
            }
        }


        //--------------------------------------------------
        // Public function

        public void Initialize(AreaVO areaVO, WallMasterVO wallMasterVO)
        {
            // With either value missing, the icon is drawn as 1/1, that is at full strength.
            if (areaVO == null || wallMasterVO == null)
            {
                Initialize(1, 1);
                return;
            }

            Initialize(areaVO.wall_hp, wallMasterVO.hp);
        }

        public void Initialize(int hp, int max_hp)
        {

            fullGO.SetActive(false);
            halfGO.SetActive(false);
            destroyedGO.SetActive(false);

            // Float division gives a fraction, e.g. hp 30 and max_hp 100 give 0.3. A max_hp of 0
            // gives infinity or NaN, and both fall through to Full unless hp is negative.
            var value = (float)hp / (float)max_hp;

            // 0 or below shows Destroyed; above 0 up to 0.5 shows Half, e.g. 50/100; above 0.5
            // shows Full, e.g. 51/100.
            if (value <= 0)
            {
                destroyedGO.SetActive(true);
            }
            else if (value <= 0.5f)
            {
                halfGO.SetActive(true);
            }
            else
            {
                fullGO.SetActive(true);
            }
        }
    }
}
