/*
 * Offers buffs to the player. SuggestBuffs shows the viewer and creates one button for each
 * configured buff that the parasite controller accepts and can place on a body part. Each new
 * button receives this viewer, the controller and its buff before Init runs.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using _Project.Scripts.Gameplay.Features.Buff;
using _Project.Scripts.Gameplay.Features.Parasite;

public class ParasiteViewer : BaseViewer
{
    [SerializeField] private RectTransform _buttonsParent;
    [SerializeField] private GameObject _buffButton;
    [SerializeField] private ParasiteController _parasite;
    [SerializeField] private PricesConfig _pricesConfig;
    
    protected override void Awake()
    {
        base.Awake();
    }

    public void SuggestBuffs()
    {
        Show(false);
        
        foreach (var buff in _pricesConfig.BuffPrices)
        {
            // A buff is skipped if CheckBuff rejects it or if no body part can take it
            // (BodyPart.None).
            if (_parasite.CheckBuff(buff) == false) continue;
            if (_parasite.GetPartForBuffToApply(buff) == BodyPart.None) continue;
            
            CreateBuffButton(buff);
        }
    }

    private void CreateBuffButton(Buff buff)
    {
        BuffButton buffButton = Instantiate(_buffButton,
                _buttonsParent.position,
                _buttonsParent.rotation,
                _buttonsParent)
            .GetComponent<BuffButton>();
        
        // These references are set before Init so Init can use them.
        buffButton._viewer = this;
        buffButton._parasite = _parasite;
        buffButton._buff = buff;
        buffButton.Init();
        
        // Selection moves to each new button, so the last one created ends up selected.
        EventSystem.current.SetSelectedGameObject(buffButton.gameObject);
    }
}
