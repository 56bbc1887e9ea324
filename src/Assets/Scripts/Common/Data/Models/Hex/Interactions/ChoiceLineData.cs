/*
 * Serialized holder for the localized text of one choice line.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;

namespace SOLNEVO
{
    [Serializable]
    public class ChoiceLineData
    {
        [SerializeField] private LocalizedString _text;

        public LocalizedString Text => _text;
    }
}
