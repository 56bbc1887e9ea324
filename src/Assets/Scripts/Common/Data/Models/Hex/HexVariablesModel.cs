/*
 * Stores a map's named bool and int variables, each with a random ulong id, in a dictionary keyed
 * by id that every lookup reads; the list exists for Unity serialization. Name-based access scans
 * all variables and also matches the type, while id-based access is a direct lookup.
 * OnBeforeSerialize copies the dictionary into the list and OnAfterDeserialize copies it back, so
 * variables added only to the dictionary are still saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SOLNEVO
{
    [Serializable]
    public class HexVariablesModel : ISerializationCallbackReceiver
    {
        /// <summary>
        /// Both value fields exist on every variable, but HexVariablesModel's accessors only read
        /// or write the one matching _type.
        /// </summary>
        [Serializable]
        public class Variable
        {
            [SerializeField] private ulong _id;
            [SerializeField] private string _name;
            [SerializeField] private VariableType _type;

            [SerializeField] private bool _boolValue;
            [SerializeField] private int _intValue;

            public ulong Id => _id;
            public string Name => _name;
            public VariableType Type => _type;

            public bool BoolValue
            {
                get => _boolValue;
                set => _boolValue = value;
            }

            public int IntValue
            {
                get => _intValue;
                set => _intValue = value;
            }

            public Variable()
            {
            }

            public Variable(ulong id, string name, VariableType type)
            {
                _id = id;
                _name = name;
                _type = type;
            }
        }

        [SerializeField] private List<Variable> _variables = new();

        /// <summary>
        /// Live store keyed by id, exposed mutably through VariablesDict.
        /// </summary>
        private Dictionary<ulong, Variable> _variablesDict = new();

        public Dictionary<ulong, Variable> VariablesDict => _variablesDict;

        // Methods

        public bool HasVariable(string name)
        {
            foreach (var pair in _variablesDict)
            {
                if (pair.Value.Name == name)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches by name alone, so an existing variable of another type is returned unchanged
        /// rather than one of the requested type being created. New variables go into both the list
        /// and the dictionary.
        /// </summary>
        public ulong AddVariableIfNotExists(string name, VariableType type)
        {
            var existing = _variablesDict.Values.FirstOrDefault(v => v.Name == name);
            if (existing != null)
            {
                return existing.Id;
            }

            var variable = new Variable(HexHelper.GenerateUID(), name, type);
            _variables.Add(variable);
            _variablesDict.Add(variable.Id, variable);
            return variable.Id;
        }

        /// <summary>
        /// A missing name, or a name held only by an int variable, reads as false.
        /// </summary>
        public bool GetBool(string name)
        {
            foreach (var pair in _variablesDict)
            {
                if (pair.Value.Type == VariableType.Bool && pair.Value.Name == name)
                {
                    return pair.Value.BoolValue;
                }
            }

            return false;
        }

        public VariableType GetVariableType(ulong id)
        {
            return _variablesDict.TryGetValue(id, out var variable) ? variable.Type : VariableType.Unknown;
        }

        public VariableType GetVariableType(string name)
        {
            foreach (var pair in _variablesDict)
            {
                if (pair.Value.Name == name)
                {
                    return pair.Value.Type;
                }
            }

            return VariableType.Unknown;
        }

        public bool GetBool(ulong id)
        {
            return _variablesDict.TryGetValue(id, out var variable) && variable.Type == VariableType.Bool &&
                   variable.BoolValue;
        }

        /// <summary>
        /// With no bool of that name, a new bool is created even when an int variable already uses
        /// the name, leaving two variables under one name. It goes into the dictionary only and
        /// reaches _variables at the next OnBeforeSerialize.
        /// </summary>
        public void SetBool(string name, bool value)
        {
            foreach (var pair in _variablesDict)
            {
                if (pair.Value.Type == VariableType.Bool && pair.Value.Name == name)
                {
                    pair.Value.BoolValue = value;
                    return;
                }
            }

            // Create the variable.
            var variable = new Variable(HexHelper.GenerateUID(), name, VariableType.Bool);
            variable.BoolValue = value;
            _variablesDict.Add(variable.Id, variable);
        }

        /// <summary>
        /// Unknown ids and ids of int variables are ignored, and nothing is created, unlike the
        /// name overload.
        /// </summary>
        public void SetBool(ulong id, bool value)
        {
            if (_variablesDict.TryGetValue(id, out var variable) && variable.Type == VariableType.Bool)
            {
                variable.BoolValue = value;
            }
        }

        /// <summary>
        /// A missing or non-int name reads as 0, the same as a stored 0.
        /// </summary>
        public int GetInt(string name)
        {
            foreach (var pair in _variablesDict)
            {
                if (pair.Value.Type == VariableType.Int && pair.Value.Name == name)
                {
                    return pair.Value.IntValue;
                }
            }

            return 0;
        }

        public int GetInt(ulong id)
        {
            return _variablesDict.TryGetValue(id, out var variable) && variable.Type == VariableType.Int
                ? variable.IntValue
                : 0;
        }

        /// <summary>
        /// Follows the same rules as SetBool by name, for int variables.
        /// </summary>
        public void SetInt(string name, int value)
        {
            foreach (var pair in _variablesDict)
            {
                if (pair.Value.Type == VariableType.Int && pair.Value.Name == name)
                {
                    pair.Value.IntValue = value;
                    return;
                }
            }

            // Create the variable.
            var variable = new Variable(HexHelper.GenerateUID(), name, VariableType.Int);
            variable.IntValue = value;
            _variablesDict.Add(variable.Id, variable);
        }

        public void SetInt(ulong id, int value)
        {
            if (_variablesDict.TryGetValue(id, out var variable) && variable.Type == VariableType.Int)
            {
                variable.IntValue = value;
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the saved list holds two variables with the
        /// same id.
        /// </summary>
        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            _variablesDict.Clear();
            foreach (var variable in _variables)
            {
                _variablesDict.Add(variable.Id, variable);
            }
        }

        /// <summary>
        /// Rebuilds the list from the dictionary, so variables created by SetBool or SetInt by name
        /// are saved too; list order follows dictionary enumeration.
        /// </summary>
        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            _variables.Clear();
            foreach (var kvp in _variablesDict)
            {
                _variables.Add(kvp.Value);
            }
        }
    }
}
