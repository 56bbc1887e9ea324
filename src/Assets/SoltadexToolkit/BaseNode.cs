/*
 * Serializable base node holding a guid, which BaseGraph and its connections use to find it, and a
 * Rect position.
 */
using System;
using UnityEngine;


namespace SOLNEVO
{
    [Serializable]
    public class BaseNode
    {
        [SerializeField]
        private string _guid;
        [SerializeField]
        private Rect _position;

        public string Guid { get => _guid; set => _guid = value; }
        public Rect Position { get => _position; set => _position = value; }
    }
}
