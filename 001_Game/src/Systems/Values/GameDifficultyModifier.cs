/*
 * Scales and offsets a value by the startup difficulty: Easy uses the easy fields, Hard the hard
 * fields, and Harder blends from no change toward the hard fields. Any other difficulty returns
 * the value unchanged. The entity and location overloads ignore their extra arguments.
 */
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Util;

namespace Game.Systems.Values {
public class GameDifficultyModifier : IGameStateModifier, ISmartValueModifier, ILocationBasedModifier {
    public float easydelta;
    public float harddelta;

    public float easymultiplier = 1f;
    public float hardmultiplier = 1f;

    public GameDifficultyModifier() {}

    public float Apply(float baseValue, Session.Entities.Entity e) {
        return Apply(baseValue);
    }

    public float Apply(float baseValue, GridPos pos, EntityTemplate template) {
        return Apply(baseValue);
    }

    public float Apply(float baseValue) {
        bool isapply = false;
        float thismultiplier = 1f;
        float thisdelta = 0f;
        switch(Game.ctx.scenario.startup.difficulty){
        case Services.Settings.StartupSettings.Difficulty.Easy:
            thismultiplier = this.easymultiplier;
            thisdelta = this.easydelta;
            isapply = true;
            break;
        case Services.Settings.StartupSettings.Difficulty.Harder: {
            // The difficulty's integer value is placed between 100 and 50 by
            // MathUtil.Uninterpolate, and that fraction blends the neutral multiplier 1 and delta
            // 0 toward the hard values.
            float between = MathUtil.Uninterpolate((int)Game.ctx.scenario.startup.difficulty, 100f, 50f);
            thismultiplier = MathUtil.Interpolate(between, thismultiplier, this.hardmultiplier);
            thisdelta = MathUtil.Interpolate(between, thisdelta, this.harddelta);
            isapply = true;
            break;
        }
        case Services.Settings.StartupSettings.Difficulty.Hard:
            thismultiplier = this.hardmultiplier;
            thisdelta = this.harddelta;
            isapply = true;
            break;
        }
        if (isapply) {
            // The multiplier applies before the delta: on Hard, base 10 with hardmultiplier 1.5
            // and harddelta -2 gives 13.
            return baseValue * thismultiplier + thisdelta;
        } else {
            return baseValue;
        }
    }
}
}
