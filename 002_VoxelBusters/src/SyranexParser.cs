/*
 * Evaluates numeric formulas stored as nested Hashtable and ArrayList trees, and fills placeholder
 * tokens in question text. GetFloatFromHashtable reads the keys of one node and folds its operand
 * list. Each operand is a float literal, a string naming a variable, or another Hashtable that is
 * evaluated recursively; GetFloatValue does this per-operand dispatch for the later operators.
 * Variables are held as strings in question.varVals, which GetVarValue reads and SetVarValue
 * updates, both in the current culture's number format. ParseQuestionText first replaces (name)
 * tokens with those variables and then replaces (Character1)-style tokens from the entity lists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;

public static class SyranexParser
{
    /// <summary>
    /// Evaluates one node of a nested formula table. Leaves are float literals, variable names
    /// looked up in question.varVals, or nested Hashtables evaluated recursively.
    /// </summary>
    public static float GetFloatFromHashtable(Hashtable hash, Syranex.Core.Entities.Questions.Question question, int index)
    {
        // Running result of the +, -, * and / folds. It stays 0 when the node has none of the keys
        // checked below, so an unrecognised node evaluates to 0.
        var floatValue = 0f;

        // Keys are tested in a fixed order. cellheight and val return at once, then the four
        // arithmetic folds run one after another on floatValue, and any later key that returns
        // discards that arithmetic result. GameObject.Find only finds active objects, and a null
        // result throws at GetComponent.
        if (hash.Contains("cellheight"))
        {
            var cellName = (string)hash["cellheight"];
            return GameObject.Find(cellName).GetComponent<GridLayoutGroup>().cellSize.y;
        }

        if (hash.Contains("val"))
        {
            var val = (string)hash["val"];

            // Only this key treats the name index as the caller's index argument. A bare "index"
            // string inside an operand list is looked up in varVals like any other name.
            if (val.Equals("index"))
            {
                return index;
            }

            return GetVarValue(question.varVals, val);
        }
        
        // The sum starts from 0, so [2, "x", 3] with x = 4 gives 9. Operands are matched by exact
        // type, and anything that is not a boxed float or string is cast to Hashtable. An int or
        // double operand therefore throws InvalidCastException, and a null operand throws
        // NullReferenceException.
        if (hash.Contains("+") == true)
        {
            var arr = (ArrayList)hash["+"];
            foreach (var o in arr)
            {
                if (o.GetType() == typeof(float))
                    floatValue = floatValue + (float)o;
                else if (o.GetType() == typeof(string))
                    floatValue = floatValue + GetVarValue(question.varVals, (string)o);
                else
                    floatValue = floatValue + GetFloatFromHashtable((Hashtable)o, question, index);
            }
        }

        // The first operand seeds the result instead of being subtracted, which overwrites any sum
        // computed above. [10, "x", 3] with x = 2 gives 10 - 2 - 3 = 5. The * and / blocks seed
        // the same way.
        if (hash.Contains("-") == true)
        {
            var arr = (ArrayList)hash["-"];
            var found = false;
            foreach (var o in arr)
            {
                if (o.GetType() == typeof(float))
                {
                    if (found)
                        floatValue = floatValue - (float)o;
                    else
                    {
                        floatValue = (float)o;
                        found = true;
                    }
                }
                else if (o.GetType() == typeof(string))
                {
                    if (found)
                        floatValue = floatValue - GetVarValue(question.varVals, (string)o);
                    else
                    {
                        floatValue = GetVarValue(question.varVals, (string)o);
                        found = true;
                    }
                }
                else
                {
                    if (found)
                        floatValue = floatValue - GetFloatFromHashtable((Hashtable)o, question, index);
                    else
                    {
                        floatValue = GetFloatFromHashtable((Hashtable)o, question, index);
                        found = true;
                    }
                }
            }
        }

        // The product is seeded by the first operand, so [2, "x"] with x = 4 gives 8, and a single
        // operand returns itself.
        if (hash.Contains("*") == true)
        {
            var arr = (ArrayList)hash["*"];
            var found = false;
            foreach (var o in arr)
            {
                if (o.GetType() == typeof(float))
                {
                    if (found)
                        floatValue = floatValue * (float)o;
                    else
                    {
                        floatValue = (float)o;
                        found = true;
                    }
                }
                else if (o.GetType() == typeof(string))
                {
                    if (found)
                        floatValue = floatValue * GetVarValue(question.varVals, (string)o);
                    else
                    {
                        floatValue = GetVarValue(question.varVals, (string)o);

                        found = true;
                    }
                }
                else
                {
                    if (found)
                        floatValue = floatValue * GetFloatFromHashtable((Hashtable)o, question, index);
                    else
                    {
                        floatValue = GetFloatFromHashtable((Hashtable)o, question, index);
                        found = true;
                    }
                }
            }
        }

        // Divides left to right, so [12, 3, 2] gives 12 / 3 / 2 = 2. A zero divisor follows float
        // rules and yields Infinity or NaN instead of throwing.
        if (hash.Contains("/") == true)
        {
            var arr = (ArrayList)hash["/"];
            var found = false;
            foreach (var o in arr)
            {
                if (o.GetType() == typeof(float))
                {
                    if (found)
                        floatValue = floatValue / (float)o;
                    else
                    {
                        floatValue = (float)o;
                        found = true;
                    }

                }
                else if (o.GetType() == typeof(string))
                {
                    if (found)
                        floatValue = floatValue / GetVarValue(question.varVals, (string)o);
                    else
                    {
                        floatValue = GetVarValue(question.varVals, (string)o);

                        found = true;
                    }
                }
                else
                {
                    if (found)
                        floatValue = floatValue / GetFloatFromHashtable((Hashtable)o, question, index);
                    else
                    {
                        floatValue = GetFloatFromHashtable((Hashtable)o, question, index);
                        found = true;
                    }
                }
            }
        }

        // ABS, SQR, COS, SIN and ROUND use only the first list element and return inside the loop,
        // so an empty list falls through to the later keys. Mathf.Cos and Mathf.Sin take radians,
        // and Mathf.Sqrt of a negative value gives NaN.
        if (hash.Contains("ABS") == true)
        {
            var arr = (ArrayList)hash["ABS"];
            foreach (var o in arr)
            {
                if (o.GetType() == typeof(float))
                    return Mathf.Abs((float)o);
                if (o.GetType() == typeof(string))
                    return Mathf.Abs(GetVarValue(question.varVals, (string)o));
                return Mathf.Abs(GetFloatFromHashtable((Hashtable)o, question, index));
            }
        }

        if (hash.Contains("SQR") == true)
        {
            var arr = (ArrayList)hash["SQR"];
            foreach (var o in arr)
            {
                if (o.GetType() == typeof(float))
                    return Mathf.Sqrt((float)o);
                if (o.GetType() == typeof(string))
                    return Mathf.Sqrt(GetVarValue(question.varVals, (string)o));
                return Mathf.Sqrt(GetFloatFromHashtable((Hashtable)o, question, index));
            }
        }

        if (hash.Contains("COS") == true)
        {
            var arr = (ArrayList)hash["COS"];
            foreach (var o in arr)
            {
                if (o.GetType() == typeof(float))
                    return Mathf.Cos((float)o);
                if (o.GetType() == typeof(string))
                    return Mathf.Cos(GetVarValue(question.varVals, (string)o));
                return Mathf.Cos(GetFloatFromHashtable((Hashtable)o, question, index));
            }
        }

        if (hash.Contains("SIN") == true)
        {
            var arr = (ArrayList)hash["SIN"];
            foreach (var o in arr)
            {
                if (o.GetType() == typeof(float))
                    return Mathf.Sin((float)o);
                if (o.GetType() == typeof(string))
                    return Mathf.Sin(GetVarValue(question.varVals, (string)o));
                return Mathf.Sin(GetFloatFromHashtable((Hashtable)o, question, index));
            }
        }

        // An empty list returns float.MinValue.
        if (hash.Contains("MAX") == true)
        {
            // Each element goes through GetFloatValue, so literals, names and nested nodes can be
            // mixed. For example, [3, {"+": [1, 4]}] gives 5.
            var arr = (ArrayList)hash["MAX"];
            var max = float.MinValue;
            for (var i = 0; i < arr.Count; i++)
                max = Mathf.Max(max, GetFloatValue(arr[i], question, index));
            return max;
        }

        if (hash.Contains("MIN") == true)
        {
            var arr = (ArrayList)hash["MIN"];
            // Mirror of MAX: the start value is float.MaxValue, so an empty list returns
            // float.MaxValue.
            var min = float.MaxValue;
            for (var i = 0; i < arr.Count; i++)
                min = Mathf.Min(min, GetFloatValue(arr[i], question, index));
            return min;
        }

        if (hash.Contains("%") == true)
        {
            // Only the first two elements are used. Float % keeps the sign of the dividend, so -7
            // % 3 gives -1, and a list with fewer than two elements throws
            // ArgumentOutOfRangeException.
            var arr = (ArrayList)hash["%"];
            return GetFloatValue(arr[0], question, index) % GetFloatValue(arr[1], question, index);
        }

        if (hash.Contains(">") == true)
        {
            var arr = (ArrayList)hash[">"];
            // The first list element must be a Hashtable holding values (two operands), true and
            // false, and only the chosen branch is evaluated. With values ["x", 5] and x = 7, the
            // true branch is returned.
            var condition = (Hashtable)arr[0];
            var values = (ArrayList)condition["values"];
            if (GetFloatValue(values[0], question, index) > GetFloatValue(values[1], question, index))
                return GetFloatValue(condition["true"], question, index);
            return GetFloatValue(condition["false"], question, index);
        }

        if (hash.Contains("=") == true)
        {
            var arr = (ArrayList)hash["="];
            var condition = (Hashtable)arr[0];
            var values = (ArrayList)condition["values"];
            // This is exact float equality, so results that differ only in their last bits take
            // the false branch.
            if (GetFloatValue(values[0], question, index) == GetFloatValue(values[1], question, index))
                return GetFloatValue(condition["true"], question, index);
            return GetFloatValue(condition["false"], question, index);
        }

        if (hash.Contains("ROUND") == true)
        {
            var arr = (ArrayList)hash["ROUND"];
            foreach (var o in arr)
            {
                if (o.GetType() == typeof(float))
                    return Mathf.Round((float)o);
                if (o.GetType() == typeof(string))
                {
                    return Mathf.Round(GetVarValue(question.varVals, (string)o));
                }
                return Mathf.Round(GetFloatFromHashtable((Hashtable)o, question, index));
            }
        }

        // Reached by arithmetic nodes, by a unary function whose list is empty, and by nodes with
        // no recognised key.
        return floatValue;
    }

    /// <summary>
    /// Shared operand dispatch for MAX, MIN, % and the comparisons: a boxed float is used as is, a
    /// string is looked up as a variable, and anything else is evaluated as a Hashtable.
    /// </summary>
    private static float GetFloatValue(object operand, Syranex.Core.Entities.Questions.Question question, int index)
    {
        if (operand.GetType() == typeof(float))
            return (float)operand;
        if (operand.GetType() == typeof(string))
            return GetVarValue(question.varVals, (string)operand);
        return GetFloatFromHashtable((Hashtable)operand, question, index);
    }

    public static void SetVarValue(Dictionary<string, string> vars, string input, float newVal)
    {
        // Only a variable that already exists is overwritten; an unknown name is ignored, so
        // variables must already be in the dictionary.
        if (vars.ContainsKey(input))
            vars[input] = newVal.ToString();
    }

    /// <summary>
    /// Missing names read as 0. Stored text is read in the current culture's float format, as
    /// SetVarValue writes it, so a value such as "2.5" reads as 2.5.
    /// </summary>
    public static float GetVarValue(Dictionary<string, string> vars, string input)
    {
        if (vars.ContainsKey(input))
        {
            // A malformed stored string makes float.Parse throw FormatException, and nothing here
            // catches it.
            return float.Parse(vars[input]);
        }

        return 0;
    }

    public static string ParseQuestionText(string text, Syranex.Core.Entities.Questions.Question question, SyranexSettings settings, List<SyranexSettings.QuestionEntity> questionEntityCharacters, List<SyranexSettings.QuestionEntity> questionEntityCharactersHeight, List<SyranexSettings.QuestionEntity> questionEntityPowerUps, List<SyranexSettings.QuestionEntity> questionEntityObstacles, List<SyranexSettings.QuestionEntity> questionEntityObstaclesHeight, List<SyranexSettings.QuestionEntity> questionEntityLocation)
    {
        // Any exception in this block, such as a token whose entity list is too short, is logged,
        // and the text is returned as far as it was substituted. Later tokens then stay
        // unreplaced.
        try
        {
            #region Variables

            // Variables come first, so a variable value that contains an entity token such as
            // (Obstacle1) is replaced by the entity steps below. The loop repeats only if a
            // replacement forms the token again.
            if (question.varVals != null)
            {
                foreach (var k in question.varVals)
                {
                    while (text.Contains("(" + k.Key + ")"))
                    {
                        text = text.Replace("(" + k.Key + ")", k.Value);
                    }
                }
            }

            #endregion Variables
            #region Entities

            #region Characters

            // Token N uses list element N - 1, and an element is read only when its token appears.
            // A two-name list is enough for text that mentions only (Character1) and (Character2),
            // but a (Character3) token then throws and the catch below ends substitution.
            if (questionEntityCharacters != null && questionEntityCharacters.Count > 0)
            {
                while (text.Contains("(Character1)"))
                {
                    text = text.Replace("(Character1)", questionEntityCharacters[0].Name);
                }

                while (text.Contains("(Character2)"))
                {
                    text = text.Replace("(Character2)", questionEntityCharacters[1].Name);
                }

                while (text.Contains("(Character3)"))
                {
                    text = text.Replace("(Character3)", questionEntityCharacters[2].Name);
                }

                while (text.Contains("(Character4)"))
                {
                    text = text.Replace("(Character4)", questionEntityCharacters[3].Name);
                }
            }

            #endregion Characters
            #region CharactersHeight

            // This block uses the same tokens as the Characters block, so it only has an effect
            // when questionEntityCharacters is null or empty. Otherwise the tokens are already
            // gone.
            if (questionEntityCharactersHeight != null && questionEntityCharactersHeight.Count > 0)
            {
                while (text.Contains("(Character1)"))
                {
                    text = text.Replace("(Character1)", questionEntityCharactersHeight[0].Name);
                }

                while (text.Contains("(Character2)"))
                {
                    text = text.Replace("(Character2)", questionEntityCharactersHeight[1].Name);
                }

                while (text.Contains("(Character3)"))
                {
                    text = text.Replace("(Character3)", questionEntityCharactersHeight[2].Name);
                }

                while (text.Contains("(Character4)"))
                {
                    text = text.Replace("(Character4)", questionEntityCharactersHeight[3].Name);
                }
            }

            #endregion CharactersHeight
            #region PowerUps

            // Only null is checked here, so an empty list throws as soon as a (PowerupN) token is
            // present; Locations below behaves the same.
            if (questionEntityPowerUps != null)
            {
                while (text.Contains("(Powerup1)"))
                {
                    text = text.Replace("(Powerup1)", questionEntityPowerUps[0].Name);
                }

                while (text.Contains("(Powerup2)"))
                {
                    text = text.Replace("(Powerup2)", questionEntityPowerUps[1].Name);
                }

                while (text.Contains("(Powerup3)"))
                {
                    text = text.Replace("(Powerup3)", questionEntityPowerUps[2].Name);
                }

                while (text.Contains("(Powerup4)"))
                {
                    text = text.Replace("(Powerup4)", questionEntityPowerUps[3].Name);
                }
            }

            #endregion PowerUps
            #region Obstacles

            if (questionEntityObstacles != null && questionEntityObstacles.Count > 0)
            {
                while (text.Contains("(Obstacle1)"))
                {
                    text = text.Replace("(Obstacle1)", questionEntityObstacles[0].Name);
                }

                while (text.Contains("(Obstacle2)"))
                {
                    text = text.Replace("(Obstacle2)", questionEntityObstacles[1].Name);
                }

                while (text.Contains("(Obstacle3)"))
                {
                    text = text.Replace("(Obstacle3)", questionEntityObstacles[2].Name);
                }

                while (text.Contains("(Obstacle4)"))
                {
                    text = text.Replace("(Obstacle4)", questionEntityObstacles[3].Name);
                }
            }

            #endregion Obstacles
            #region ObstaclesHeight

            // Like the two character lists, this block only fills tokens left when
            // questionEntityObstacles is null or empty.
            if (questionEntityObstaclesHeight != null && questionEntityObstaclesHeight.Count > 0)
            {
                while (text.Contains("(Obstacle1)"))
                {
                    text = text.Replace("(Obstacle1)", questionEntityObstaclesHeight[0].Name);
                }

                while (text.Contains("(Obstacle2)"))
                {
                    text = text.Replace("(Obstacle2)", questionEntityObstaclesHeight[1].Name);
                }

                while (text.Contains("(Obstacle3)"))
                {
                    text = text.Replace("(Obstacle3)", questionEntityObstaclesHeight[2].Name);
                }

                while (text.Contains("(Obstacle4)"))
                {
                    text = text.Replace("(Obstacle4)", questionEntityObstaclesHeight[3].Name);
                }
            }

            #endregion ObstaclesHeight
            #region Locations

            if (questionEntityLocation != null)
            {
                while (text.Contains("(Location1)"))
                {
                    text = text.Replace("(Location1)", questionEntityLocation[0].Name);
                }

                while (text.Contains("(Location2)"))
                {
                    text = text.Replace("(Location2)", questionEntityLocation[1].Name);
                }

                while (text.Contains("(Location3)"))
                {
                    text = text.Replace("(Location3)", questionEntityLocation[2].Name);
                }

                while (text.Contains("(Location4)"))
                {
                    text = text.Replace("(Location4)", questionEntityLocation[3].Name);
                }
            }

            #endregion Locations

            #endregion Entities
        }
        catch (Exception e)
        {
            // The exception is logged and not rethrown, so callers always get a string back, and a
            // null text returns as null.
            Debug.LogError(e.Message + ". stacktrace: " + e.StackTrace);
        }

        return text;
    }
}
