/*
 * Registers four prefab definitions with the world's prefab registry when the plugin starts. Three
 * of them (Renderable, Flooring and Wall) are abstract, and LabelledZone is not. Each definition
 * pairs a FactoryArgs table, which names and types the arguments, with a Factory lambda. The
 * lambda looks those arguments up by name, casts them, adds them to the entity it is given as
 * components, and returns that entity. Flooring names Renderable in BasePrefabs, and Renderable is
 * registered before it.
 */
using PenalTycoon.Core;
using PenalTycoon.Core.ECS.Component;
using PenalTycoon.Core.ECS.Component.Floor;
using PenalTycoon.Core.ECS.Component.Wall;
using PenalTycoon.Core.ECS.Component.Zone;
using PenalTycoon.Core.MapTile.Wall;
using PenalTycoon.Core.PluginSupport;
using PenalTycoon.Core.Prefab;

namespace PenalTycoon.Base
{
  public class Bootstrapper : IPluginBootstrapper
  {
    /// <summary>
    /// Returns true once all four Register calls have returned, since nothing here reports failure.
    /// </summary>
    public bool Initialize(World world)
    {

      world.Prefabs.Register(new PrefabDef
      {
        Id = PrefabIds.Renderable,
        IsAbstract = true,
        FactoryArgs = new()
        {
          {
            "Position", new PrefabDef.ArgDef
            {
              Type = typeof(Position),
              Description = "Initial position.",
            }
          },
          {
            "Sprite", new PrefabDef.ArgDef
            {
              Type = typeof(NamespacedId),
              Description = "ID of initial sprite.",
            }
          },
        },
        Factory = (_, entity, args) =>
        {
          // Factories read arguments by the exact keys declared in FactoryArgs and cast them to
          // the declared Type, so a renamed key or changed Type must be changed in both places.
          // The sprite ID is wrapped in a Sprite component, while Position is added as passed.
          entity.Add(new Sprite((NamespacedId)args["Sprite"]));
          entity.Add((Position)args["Position"]);

          return entity;
        },
      });
      world.Prefabs.Register(new PrefabDef
      {
        Id = PrefabIds.Flooring,
        IsAbstract = true,
        FactoryArgs = new()
        {
          {
            "WalkSpeed", new PrefabDef.ArgDef
            {
              Type = typeof(float),
              Description = "Walk speed multiplicator (<1.0 means slowing down)."
            }
          },
        },
        BasePrefabs = new()
        {
          {
            PrefabIds.Renderable,
            new()
          }
        },
        Factory = (_, tileFloorEntity, args) =>
        {
          tileFloorEntity.Add(new FloorTag());
          // WalkSpeed holds a multiplier: 1.0 keeps normal speed, and 0.5 halves it.
          tileFloorEntity.Add(new WalkSpeed((float)args["WalkSpeed"]));
          
          return tileFloorEntity;
        },
      });
      // Wall names no base prefab, so it declares its own Sprites and Position arguments and adds
      // WallSprites rather than Renderable's Sprite component.
      world.Prefabs.Register(new PrefabDef
      {
        Id = PrefabIds.Wall,
        IsAbstract = true,
        FactoryArgs = new()
        {
          {
            "Sprites", new PrefabDef.ArgDef
            {
              Type = typeof(WallSprites),
              Description = "Sprites for the wall segment.",
            }
          },
          {
            "Position", new PrefabDef.ArgDef
            {
              Type = typeof(Position),
              Description = "Position of the wall segment.",
            }
          },
          {
            "Orientation", new PrefabDef.ArgDef
            {
              Type = typeof(Orientation),
              Description = "Vertical or horizontal?",
            }
          },
          {
            "VisibilityThrough", new PrefabDef.ArgDef
            {
              Type = typeof(WallVisibilityThrough),
              Description = "Can the light pass through?",
            }
          },
          {
            "Passability", new PrefabDef.ArgDef
            {
              Type = typeof(WallPassability),
              Description = "Can someone walk through? (E.g. it's a curtain)",
            }
          },
          {
            "IsCapital", new PrefabDef.ArgDef
            {
              Type = typeof(bool),
              Description = "Can it hold other walls and floor tiles?",
            }
          },
        },
        Factory = (_, wallSection, args) =>
        {
          wallSection.Add(new WallTag());
          wallSection.Add((WallSprites)args["Sprites"]);
          wallSection.Add((Position)args["Position"]);
          wallSection.Add((Orientation)args["Orientation"]);
          // The two enum arguments are wrapped in components of matching names, and IsCapital
          // becomes a Capital component, while Sprites, Position and Orientation are added as
          // passed.
          wallSection.Add(new VisibilityThrough((WallVisibilityThrough)args["VisibilityThrough"]));
          wallSection.Add(new Passability((WallPassability)args["Passability"]));
          wallSection.Add(new Capital((bool)args["IsCapital"]));
        
          return wallSection;
        },
      });
      
      // LabelledZone leaves IsAbstract unset, unlike the three prefabs above. Position marks its
      // top-left corner and Size its extent.
      world.Prefabs.Register(new PrefabDef
      {
        Id = PrefabIds.LabelledZone,
        FactoryArgs = new()
        {
          {
            "Position", new PrefabDef.ArgDef
            {
              Type = typeof(Position),
              Description = "Top-left corner.",
            }
          },
          {
            "Size", new PrefabDef.ArgDef
            {
              Type = typeof(Size),
              Description = "Zone size.",
            }
          },
          {
            "Text", new PrefabDef.ArgDef
            {
              Type = typeof(Text),
              Description = "Zone name.",
            }
          },
        },
        Factory = (_, entity, args) =>
        {
          entity.Add(new LabelledZoneTag());
          entity.Add((Position)args["Position"]);
          entity.Add((Size)args["Size"]);
          entity.Add((Text)args["Text"]);
  
          return entity;
        },
      });
      return true;
    }
  }
}
