/*
 * City backdrop data: a daily rain probability, and building templates made of floor and roof
 * names, with width, depth and height parameters.
 */
using System.Collections.Generic;
using MideTra.Math;

namespace Game.Services.Settings
{
    public class WeatherDefinition
    {
        public float dailyrainprobability;
    }
    
    public class BuildingsDefinition
    {
        public List<BuildingDefintion> templates;
        public int buildingwidth;
        public int boundingbuildingdepth;
        public int heightvariation;
        public int depthperheight;
        
        /// <summary>
        /// The depth bounds default to 150 and 500 unless the loaded data sets them.
        /// </summary>
        public float mindepth = 150f;
        public float maxdepth = 500f;
    }
    
    public class BuildingDefintion
    {
        public string groundfloor;
        public string secondfloor;
        public string repeatfloor;
        public string roof;
        public string rooflayers;
    }
    
    public class WorldSettings
    {
        public WeatherDefinition weather;
        public BuildingsDefinition buildings;
    }
}
