/*
 * Holds the account name and password used to set up user registration, along with the image
 * entries for each question-entity category, each paired with a matching default list.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A ScriptableObject containing Syranex Learning settings.
/// </summary>
public class SyranexSettings : ScriptableObject
{
    public const string VERSION = "1.0";

	public string SyranexAccountName;
	/// <summary>
	/// Read together with the account name by SyranexRegistration and passed to
	/// UserRegistration.Setup.
	/// </summary>
	public string SyranexAccountPassword;

    [System.Serializable]
    public class QuestionEntity
    {
        public string Name;
        public string ImagePath;
        /// <summary>
        /// Because this is a property, Unity does not save it with the asset; only Name and
        /// ImagePath are serialized, and the sprite stays unset until code assigns it.
        /// </summary>
        public Sprite Image { get; set; }

        public QuestionEntity(string name, string imagePath)
        {
            Name = name;
            ImagePath = imagePath;
        }
    }

    public enum QuestionEntityState {
        Character,
        Powerup,
        Obstacle,
        Pathway,
        Location,
        Misc
    }

    public enum SubQuestionEntityState {
        Standard,
        Height
    }

    public QuestionEntityState CurrectState;
    public SubQuestionEntityState CurrectStateCharacter;
    public SubQuestionEntityState CurrectStateObstacle;

    public QuestionEntity Coin;
    public List<QuestionEntity> Characters = new List<QuestionEntity>();
    public List<QuestionEntity> CharactersHeight = new List<QuestionEntity>();
    public List<QuestionEntity> PowerUps = new List<QuestionEntity>();
    public List<QuestionEntity> Obstacles = new List<QuestionEntity>();
    public List<QuestionEntity> ObstaclesHeight = new List<QuestionEntity>();
    public List<QuestionEntity> Pathways = new List<QuestionEntity>();
    public List<QuestionEntity> Locations = new List<QuestionEntity>();

    /// <summary>
    /// The Default fields mirror the coin and the seven lists above one for one, but have no
    /// initializer of their own.
    /// </summary>
    public QuestionEntity DefaultCoin;
    public List<QuestionEntity> DefaultCharacters; 
    public List<QuestionEntity> DefaultCharactersHeight;
    public List<QuestionEntity> DefaultPowerUps; 
    public List<QuestionEntity> DefaultObstacles; 
    public List<QuestionEntity> DefaultObstaclesHeight;
    public List<QuestionEntity> DefaultPathways;
    public List<QuestionEntity> DefaultLocations;

}
