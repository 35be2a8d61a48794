using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Syranex.Core.Entities.Questions;

/// <summary>
/// Builds a question's visual hint as images of the settings' entities inside
/// SyranexQuestions.VisualHintTarget. Template (Syranex/VisualHints/Json/[tag]/[vhname]):
/// {"images":[{"entity":"Character1","count":V,"x":V,"y":V,"w":V,"h":V}, ...]}, one entry per row of
/// images; "entity" is "Coin" or an entity kind with its 1-based number as in the question text's
/// placeholders (Character, Powerup, Obstacle, Pathway, Location); "count" copies (default 1) are made,
/// each at anchored position x,y (default 0) with size w,h (default 100), in pixels from the target's
/// centre. Setup file (Syranex/VisualHints/Json/[tag]/setup/[vhname]): {"characters":V,
/// "hcharacters":V, "powerups":V, "obstacles":V, "hobstacles":V, "pathways":V, "locations":V}, each
/// optional: how many entities of that list the question uses. A value V is a number, a name from the
/// question's varVals, or a SyranexParser formula such as {"+":["X",1]}; in an image entry
/// {"val":"index"} is the copy's index, 0 to count-1.
/// </summary>
public class SyranexVisualHintCreator : MonoBehaviour {
    private readonly List<GameObject> _images = new List<GameObject>();

    public bool IsPortraitMode {
        get { return Screen.height > Screen.width; }
    }

    /// <summary>
    /// Replaces the hint shown so far. Characters and obstacles use the height lists when the plain
    /// lists are empty, as SyranexParser does for their names.
    /// </summary>
    public void SetupQuestionVisual(Hashtable questionHash, Question question, SyranexSettings settings, List<SyranexSettings.QuestionEntity> characters, List<SyranexSettings.QuestionEntity> charactersHeight, List<SyranexSettings.QuestionEntity> powerUps, List<SyranexSettings.QuestionEntity> obstacles, List<SyranexSettings.QuestionEntity> obstaclesHeight, List<SyranexSettings.QuestionEntity> pathways, List<SyranexSettings.QuestionEntity> locations) {
        ResetPanel();
        Transform target = GetComponent<SyranexQuestions>().VisualHintTarget.transform;

        foreach (Hashtable item in (ArrayList)questionHash["images"]) {
            var entityName = (string)item["entity"];
            var kind = entityName.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
            var number = kind.Length < entityName.Length ? int.Parse(entityName.Substring(kind.Length)) : 1;

            List<SyranexSettings.QuestionEntity> list = null;
            switch (kind) {
                case "Coin":
                    list = new List<SyranexSettings.QuestionEntity>() { settings.Coin ?? settings.DefaultCoin };
                    break;
                case "Character":
                    list = characters.Count > 0 ? characters : charactersHeight;
                    break;
                case "Powerup":
                    list = powerUps;
                    break;
                case "Obstacle":
                    list = obstacles.Count > 0 ? obstacles : obstaclesHeight;
                    break;
                case "Pathway":
                    list = pathways;
                    break;
                case "Location":
                    list = locations;
                    break;
            }
            if (list == null || number < 1 || number > list.Count) {
                Debug.LogError("Visual hint entity not available: " + entityName);
                continue;
            }

            var entity = list[number - 1];
            if (entity.Image == null) {
                entity.Image = Resources.Load<Sprite>(entity.ImagePath);
            }

            var count = (int)GetValue(item, "count", 1, question, 0);
            for (var i = 0; i < count; i++) {
                var imageObject = new GameObject(entityName + " " + i);
                RectTransform rect = imageObject.AddComponent<RectTransform>();
                rect.SetParent(target, false);
                rect.anchoredPosition = new Vector2(GetValue(item, "x", 0, question, i), GetValue(item, "y", 0, question, i));
                rect.sizeDelta = new Vector2(GetValue(item, "w", 100, question, i), GetValue(item, "h", 100, question, i));
                imageObject.AddComponent<Image>().sprite = entity.Image;
                _images.Add(imageObject);
            }
        }
    }

    public void ResetPanel() {
        foreach (var image in _images) {
            Destroy(image);
        }
        _images.Clear();
    }

    /// <summary>
    /// A number, a variable name looked up in question.varVals, or a formula table evaluated by
    /// SyranexParser, where {"val":"index"} gives index.
    /// </summary>
    public static float GetValue(object node, Question question, int index = 0) {
        if (node is string) {
            return SyranexParser.GetVarValue(question.varVals, (string)node);
        }
        if (node is Hashtable) {
            return SyranexParser.GetFloatFromHashtable((Hashtable)node, question, index);
        }
        return Convert.ToSingle(node);
    }

    private static float GetValue(Hashtable item, string key, float defaultValue, Question question, int index) {
        return item.ContainsKey(key) ? GetValue(item[key], question, index) : defaultValue;
    }
}
