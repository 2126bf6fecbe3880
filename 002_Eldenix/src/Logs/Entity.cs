/*
 * Records one log line: its type, tag and text, plus the local time it was created, as a long time
 * string. The type name and brush come from EntityTypeHelper.
 */
using System;
using System.Windows.Media;

namespace Eldenix.Logs {
  public class Entity {
    public readonly string time;
    public readonly EntityType type;
    public readonly string tag;
    public readonly string text;

    public Entity(EntityType _type, string _tag, string _text) {
      time = System.DateTime.Now.ToLongTimeString();
      type = _type;
      tag = _tag;
      text = _text;
    }

    public string getType() {
      return EntityTypeHelper.toString(type);
    }

    public Brush getBrush() {
      return EntityTypeHelper.getBrush(type);
    }
  } // Entity
} // Ns
