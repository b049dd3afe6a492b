/*
 * Sets an entity's display colour and passes it to each of its group objects through their own
 * SetEntityColor, but reads the colour back only from the entity's own display.
 */
using UnityEngine;

public class EntityColorHelper{

    private readonly EntityController entityController;

    public EntityColorHelper(EntityController entityController)
    {
        this.entityController = entityController;
    }

    public void SetEntityColor(Color color)
    {
        entityController.display.EntityColor = color;
        foreach (var childEntityController in entityController.GetGroupObjects())
        {
            childEntityController.SetEntityColor(color);
        }
    }

    public Color GetEntityColor()
    {
        return entityController.display.EntityColor;
    }
}
