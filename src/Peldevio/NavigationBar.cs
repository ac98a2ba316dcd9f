/*
 * Navigation bar that re-renders at the start of each view transition. It reads the target view's
 * navigation configuration and whether that view is the root. It then shows a back button only
 * away from the root, plus either a title or, when there is none, a centre icon.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Peldevio {
  public class NavigationBar : BasicUIComponent {
    [SerializeField]
    private GameObject centerIconImage;
    [SerializeField]
    private StackNavigationController navigationController;
    [SerializeField]
    private Text titleLabel;
    [SerializeField]
    private GameObject leftButton;

    protected BasicNavigationConfigurationForView config;
    private bool isAtRootView;

    public NavigationBar() {
    }

    protected void Awake() {
      // Everything starts hidden until the first OnBeginTransition renders.
      this.leftButton.SetActive(false);
      this.titleLabel.gameObject.SetActive(false);
      this.centerIconImage.SetActive(false);
    }

    public virtual void OnBeginTransition(View toView) {
      // A null target clears the configuration, so the title renders empty.
      this.config = (toView == null) ? null : toView.navigationConfiguration;
      this.isAtRootView = this.navigationController.IsRootView(toView);
      this.RenderView();
    }

    public void OnEndTransition(View toView) {
    }

    public void OnLeftButtonTap() {
      // At the root there is nothing to pop back to.
      if (!this.isAtRootView) {
        this.navigationController.PopViewAnimated();
      }
    }

    public void OnRightButtonTap() {
    }

    protected virtual void RenderView() {
      this.leftButton.SetActive(!this.isAtRootView);
      this.titleLabel.text = (this.config) ? this.config.Title : string.Empty;
      // Example: an empty Title hides the label and shows the centre icon instead.
      bool hasTitle = this.titleLabel.text.Length > 0;
      this.titleLabel.gameObject.SetActive(hasTitle);
      this.centerIconImage.SetActive(!hasTitle);
    }
  }
}
