using _Project.Scripts.Gameplay.Features.Buff;
using _Project.Scripts.Gameplay.Features.Parasite;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One offered buff. ParasiteViewer sets the public fields, then calls Init.
/// </summary>
public class BuffButton : MonoBehaviour
{
    public ParasiteViewer _viewer;
    public ParasiteController _parasite;
    public Buff _buff;

    [SerializeField] private Button _button;
    [SerializeField] private TMP_Text _titleText;
    [SerializeField] private TMP_Text _descriptionText;
    [SerializeField] private TMP_Text _priceText;
    [SerializeField] private Image _iconImage;

    public void Init()
    {
        _titleText.text = _buff.Title;
        _descriptionText.text = _buff.Description;
        _priceText.text = _buff.Price.ToString();
        _iconImage.sprite = _buff.Icon;
        _button.onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        // The offer is closed and its buttons removed before buying, so an offer that the
        // purchase itself brings (a fifth parasite level) is neither hidden nor removed.
        _viewer.Hide();
        foreach (var buffButton in transform.parent.GetComponentsInChildren<BuffButton>())
        {
            Destroy(buffButton.gameObject);
        }

        _parasite.BuyAndApplyBuff(_buff);
    }
}
