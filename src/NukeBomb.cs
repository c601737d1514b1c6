/*
 * A falling bomb is built from colliderless primitives, an orange glow light and a 3D whistle
 * sound. Init must be called once after the component is added, to place the bomb and record the
 * ground height. Update then drops it with growing speed while spinning it. Within 1.5 units of
 * the ground it detonates and destroys itself together with its parts' materials.
 */
using UnityEngine;

namespace CreativeMode;

internal class NukeBomb : MonoBehaviour
{
    private float groundY;
    private float speed;
    private AudioSource whistle;

    public void Init(Vector3 start, float ground)
    {
        transform.position = start;
        groundY = ground;

        AddPart(GameObject.CreatePrimitive(PrimitiveType.Capsule), new Vector3(1.2f, 2.2f, 1.2f),
            new Color(0.2f, 0.22f, 0.2f), Vector3.zero);
        AddPart(GameObject.CreatePrimitive(PrimitiveType.Cube), new Vector3(0.1f, 1f, 2.4f), new Color(0.7f, 0.1f, 0.05f), new Vector3(0f, 1.7f, 0f));
        AddPart(GameObject.CreatePrimitive(PrimitiveType.Cube), new Vector3(2.4f, 1f, 0.1f), new Color(0.7f, 0.1f, 0.05f), new Vector3(0f, 1.7f, 0f));
        AddPart(GameObject.CreatePrimitive(PrimitiveType.Sphere), new Vector3(1.3f, 0.25f, 1.3f), new Color(1f, 0.85f, 0.1f), new Vector3(0f, 0.3f, 0f));

        Light light = new GameObject("Glow").AddComponent<Light>();
        light.transform.SetParent(transform, false);
        light.color = new Color(1f, 0.4f, 0.1f);
        light.range = 60f;
        light.intensity = 3f;

        whistle = gameObject.AddComponent<AudioSource>();
        whistle.clip = NukeEffect.WhistleClip();
        whistle.spatialBlend = 1f;
        whistle.maxDistance = 400f;
        whistle.rolloffMode = AudioRolloffMode.Linear;
        whistle.volume = 0.7f;
        whistle.Play();
    }

    private void AddPart(GameObject part, Vector3 scale, Color color, Vector3 pos)
    {
        // Removing the collider keeps the falling parts from colliding with anything on the way
        // down.
        Destroy(part.GetComponent<Collider>());
        part.transform.SetParent(transform, false);
        part.transform.localPosition = pos;
        part.transform.localScale = scale;
        // Each part gets its own new material, which is freed just before the bomb is destroyed.
        part.GetComponent<Renderer>().sharedMaterial = Visuals.NewMaterial(color);
    }

    private void Update()
    {
        // Speed grows by 25 units per second each second. After 2 seconds it is 50, and the bomb
        // has fallen about 50 units.
        speed += 25f * Time.deltaTime;
        transform.position += Vector3.down * speed * Time.deltaTime;
        transform.Rotate(0f, 90f * Time.deltaTime, 0f);
        if (transform.position.y <= groundY + 1.5f)
        {
            // The blast is placed at the recorded ground height, not at the bomb's own height,
            // which is 1.5 units above it or lower if a long frame overshoots.
            Nuke.Detonate(new Vector3(transform.position.x, groundY, transform.position.z));
            // The parts' own materials go too, since the engine does not free them.
            foreach (Renderer r in GetComponentsInChildren<Renderer>()) Destroy(r.sharedMaterial);
            Destroy(gameObject);
        }
    }
}
