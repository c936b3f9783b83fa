using TMPro;
using UnityEngine;

namespace Assets.Scripts.TextInfo
{
    public static class TmpCharacterDataExtracter
    {
        /// <summary>
        /// The top left of the character at raw index <paramref name="index"/>, moved down by the
        /// pages above it, so positions run on from page to page. Null when no character has that
        /// index.
        /// </summary>
        public static Vector3? GetCharacterDisplayPositionWithPage(int index, TMP_CharacterInfo[] characterInfo, int pageHeight)
        {
            for (var i = 0; i < characterInfo.Length; i++)
            {
                if (index == characterInfo[i].index)
                {
                    var position = characterInfo[i].topLeft;
                    position.y -= characterInfo[i].pageNumber * pageHeight;
                    return position;
                }
            }

            return null;
        }
    }
}
