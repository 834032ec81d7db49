/*
 * Copies the color of the copy object's Image or RawImage onto this object's own Image and
 * RawImage every frame, in edit mode as well as in play.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class CopyColor : MonoBehaviour
{
    [SerializeField]
    private RectTransform copy;
    private Image imageToCopy;
    private RawImage rawImageToCopy;

    private Image image;
    private RawImage rawImage;

    private void CacheComponents()
    {
        image = GetComponent<Image>();
        rawImage = GetComponent<RawImage>();

        if(copy != null)
        {
            imageToCopy = copy.GetComponent<Image>();
            rawImageToCopy = copy.GetComponent<RawImage>();
        }
    }

    private void Awake()
    {
        CacheComponents();
    }
	
	private void Update()
    {
        if(Application.isEditor &&
           !Application.isPlaying )
        {
            // Outside play mode the references are looked up again every frame, so a newly
            // assigned copy field takes effect at once.
            CacheComponents();
        }

        Color c = Color.white;
        if( imageToCopy != null )
        {
            c = imageToCopy.color;
        }
        // A RawImage color wins over an Image color, and with no source graphic the targets are
        // set to white.
        if( rawImageToCopy != null )
        {
            c = rawImageToCopy.color;
        }

        if( image != null )
        {
            image.color = c;
        }
        if( rawImage != null )
        {
            rawImage.color = c;
        }
	}
}
